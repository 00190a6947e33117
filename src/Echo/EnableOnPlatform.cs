/*
 * On every scenario load, shows this GameObject only when the reported app type matches the
 * configured platform. The handler is added in Awake and removed only in OnDestroy, so a
 * deactivated object still receives later loads and can be shown again.
 */
using UnityEngine;
using Echo.Shared;

namespace Echo
{
    public class EnableOnPlatform : MonoBehaviour
    {
        [SerializeField] private EchoAppType _platform;

        private void Awake()
        {
            SharedCallbacks.ScenarioLoaded += OnScenarioLoaded;
        }

        private void OnDestroy()
        {
            SharedCallbacks.ScenarioLoaded -= OnScenarioLoaded;
        }

        private void OnScenarioLoaded(IPlatformDataProvider platformDataProvider)
        {
            EchoAppType appType = platformDataProvider.GetAppType();

            // An UNKNOWN type leaves the current active state unchanged.
            if (appType == EchoAppType.UNKNOWN)
            {
                if (!Application.isEditor)
                    Debug.LogWarning("Platform data provider returned UNKNOWN app type.");

                return;
            }

            gameObject.SetActive(appType == _platform);
        }
    }
}
