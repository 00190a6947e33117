using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo
{
    /// <summary>
    /// Reports whether the backend answered a probe request. The state is kept in properties and
    /// also raised through ConnectionResult.
    /// </summary>
    public class ConnectionSystem : EchoSystem
    {
        /// <summary>
        /// Starts out true, so code that reads it before a check finishes treats the app as online.
        /// </summary>
        public bool HasConnection { get; private set; } = true;
        public bool CheckedConnection { get; private set; }

        [Header("Debug Options")]
        [SerializeField] private bool _forceOffline;
        
        public event Action<bool> ConnectionResult;

        /// <summary>
        /// Each call starts a new coroutine, and overlapping checks each update the state and fire
        /// the event.
        /// </summary>
        public void CheckConnection()
        {
            StartCoroutine(CheckConnectionRoutine());
        }

        private IEnumerator CheckConnectionRoutine()
        {
            Debug.Log("[Connection] Waiting for Connection Check...");

            if (!_forceOffline) {
                var url = "https://platform-functions.example/api/Authenticate";
                var form = new WWWForm();
                using (var connectionRequest = UnityWebRequest.Post(url, form))
                {
                    connectionRequest.SetRequestHeader("Ocp-Apim-Subscription-Key", "YOUR_SUBSCRIPTION_KEY");
                    yield return connectionRequest.SendWebRequest();
                    // Any transport or HTTP error is treated as offline. A non-null error string
                    // is the only test used.
                    if (connectionRequest.error != null)
                    {
                        Debug.Log("[Connection] OFFLINE - " + connectionRequest.result);
                        // CheckedConnection is set before the event fires, so handlers see
                        // consistent state.
                        CheckedConnection = true;
                        HasConnection = false;
                        ConnectionResult?.Invoke(false);
                    }
                    else
                    {
                        Debug.Log("[Connection] ONLINE - " + connectionRequest.result);
                        CheckedConnection = true;
                        HasConnection = true;
                        ConnectionResult?.Invoke(true);
                    }
                }
            }
            else
            {
                Debug.Log("[Connection] FORCED OFFLINE");
                CheckedConnection = true;
                HasConnection = false;
                ConnectionResult?.Invoke(false);
                // Yields once so this branch is also a valid iterator, yet the event has already
                // fired before this frame ends.
                yield return null;
            }

        }
    }
}
