using System;
using Echo.Scenario;
using Echo.Shared;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.UI;

namespace Echo
{
    public class GuideDataProvider : MonoBehaviour, IPlatformDataProvider
    {
        #region Events
        public event Action ContentLoaded;
        #endregion
        
        public EchoAppType GetAppType()
        {
            return EchoAppType.GUIDE;
        }

        private void Start()
        {
            SharedCallbacks.AddCallbackProvider(this);
            // ContentLoaded follows every completed scenario scene load, but not lobby loads.
            EchoGuide.LoadedScenarioScenes += OnScenarioScenesLoaded;
        }

        private void OnScenarioScenesLoaded()
        {
            ContentLoaded?.Invoke();
        }
    }
}
