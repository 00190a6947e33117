/*
 * Pairs a UnityWebRequest with its URL, and declares a callback type for the status of multiple
 * requests.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Echo.Shared.Api {
    public struct PendingWebRequest {
        public string url;
        public UnityWebRequest value;
    }

    public delegate void MultipleWebRequestUpdate(MultipleRequestStatus status);
}
