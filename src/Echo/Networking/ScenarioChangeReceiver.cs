using System;
using UnityEngine;
using Echo.Scenario;

namespace Echo.Networking
{
    /// <summary>
    /// Treats initialization as finished once the last batch received ends with an initialization
    /// value and no further batch arrives for 1 second; then it calls the callback once.
    /// </summary>
    public class ScenarioChangeReceiver
    {
        public bool FinishedInitialization { get; private set; }

        private bool _isReceivingChanges;
        private ChangeType _lastReceivedChangeType;
        private const float INITIALIZATION_TIMEOUT = 1.0f;

        private float _currentInitializationTimeout;
        private readonly Action _initializationCallback;

        public ScenarioChangeReceiver(Action initializationCallback)
        {
            _initializationCallback = initializationCallback;
        }

        public void Receive(ChangeInfo[] changes)
        {
            if (changes.Length == 0)
            {
                return;
            }

            // Only the last change in the batch decides the type. Example: a batch ending with a
            // user value stops the timeout from counting.
            var lastChange = changes[^1];
            _lastReceivedChangeType = lastChange.changeType;
            _currentInitializationTimeout = 0.0f;
            _isReceivingChanges = true;
        }

        public void Update()
        {
            if (!_isReceivingChanges ||
                FinishedInitialization ||
                _lastReceivedChangeType != ChangeType.INITIALIZATION_VALUE)
            {
                return;
            }

            // The timeout uses frame time, so it counts only while the owner keeps calling Update.
            _currentInitializationTimeout += Time.deltaTime;
            if (_currentInitializationTimeout >= INITIALIZATION_TIMEOUT)
            {
                FinishedInitialization = true;
                _initializationCallback.Invoke();
            }
        }

        /// <summary>
        /// The timeout counter is not zeroed here; the next Receive resets it before counting
        /// begins.
        /// </summary>
        public void Reset()
        {
            _isReceivingChanges = false;
            FinishedInitialization = false;
        }
    }
}
