using System;
using UnityEngine;
using Echo.Shared;

namespace Echo
{
    public class ExploreDataProvider : MonoBehaviour, IPlatformDataProvider
    {
        /// <summary>
        /// Raised each time the session reaches LOADED_SCENARIO, so it can fire once per scenario
        /// loaded.
        /// </summary>
        public event Action ContentLoaded;

        public EchoAppType GetAppType()
        {
            return EchoAppType.EXPLORE;
        }

        private void Start()
        {
            SharedCallbacks.AddCallbackProvider(this);
            // Subscribed in Start and never removed, so this must live as long as the app.
            EchoExplore.ExploreStateChanged += OnExploreStateChanged;
        }

        private void OnExploreStateChanged(ExploreState newState)
        {
            if (newState == ExploreState.LOADED_SCENARIO)
            {
                ContentLoaded?.Invoke();
            }
        }
    }
}
