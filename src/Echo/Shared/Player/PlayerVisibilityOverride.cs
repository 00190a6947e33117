/*
 * Applies a serialized visibility setting to every player proxy on the tagged Player object once a
 * scenario loads, and resets those proxies when this component is destroyed. Awake subscribes to
 * ScenarioLoaded, whose handler stores the platform provider and calls Override. Override skips
 * EXPLORE apps, finds and caches the proxies through Initialize, then applies the setting to each
 * one.
 */
using Echo.Scenario;
using UnityEngine;

namespace Echo.Shared.Player
{
    public class PlayerVisibilityOverride : MonoBehaviour
    {
        [SerializeField] private PlayerVisibility _visibility;
        /// <summary>
        /// Stays null until the first lookup, so OnDestroy resets nothing if Override never ran.
        /// </summary>
        private IPlayerProxy[] _playerProxies;
        private IScenarioDataProvider _scenarioDataProvider;
        /// <summary>
        /// Null until ScenarioLoaded fires, so a direct Override call before then finds no app type
        /// and does not take the EXPLORE early return.
        /// </summary>
        private IPlatformDataProvider _platformDataProvider;

        private void Awake()
        {
            SharedCallbacks.ScenarioLoaded += OnScenarioLoaded;
        }

        private void OnDestroy()
        {
            SharedCallbacks.ScenarioLoaded -= OnScenarioLoaded;

            if (_playerProxies != null)
            {
                // Reset the visibility overrides on destroy.
                foreach (IPlayerProxy playerProxy in _playerProxies)
                {
                    if (playerProxy is MonoBehaviour monoBehaviour && monoBehaviour == null)
                    {
                        // Player proxy has been destroyed already, cannot reset visibility.
                        // Passive players are destroyed seperately from the PlayerAvatarRoot so we might arrive here.
                        continue;
                    }

                    playerProxy.ResetVisibility();
                }
            }
        }

        private void OnScenarioLoaded(IPlatformDataProvider platformDataProvider)
        {
            _platformDataProvider = platformDataProvider;
            Override();
        }

        /// <summary>
        /// Public, so it can be called again, and each call applies the visibility to every cached
        /// proxy once more.
        /// </summary>
        public void Override()
        {
            if (_platformDataProvider?.GetAppType() == EchoAppType.EXPLORE)
                return; // no need to override in explore mode.

            bool success = Initialize();
            if (!success)
                return;

            Debug.Log($"[PlayerVisibilityOverride] Overriding player visibility with {_visibility}.");
            foreach (IPlayerProxy playerProxy in _playerProxies)
            {
                playerProxy.OverrideVisibility(_visibility);
            }
        }

        private bool Initialize()
        {
            // An empty array left by a failed lookup does not count as initialized, so the next
            // call searches again.
            if (_playerProxies != null && _playerProxies.Length > 0) return true; // already initialized

            _playerProxies = TaggedGameObjects.Player.GetComponents<IPlayerProxy>(true);

            bool initialized = _playerProxies.Length > 0;
            if (!initialized)
            {
                // The warning is logged only for GUIDE apps, and a null provider logs nothing.
                if (_platformDataProvider?.GetAppType() == EchoAppType.GUIDE)
                {
                    Debug.LogWarning("Could not find any player proxies on player visibility override.");
                }
            }

            return initialized;
        }
    }
}
