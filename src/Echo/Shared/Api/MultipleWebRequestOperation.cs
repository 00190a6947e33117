using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo.Shared.Api
{
    /// <summary>
    /// Polled by a coroutine. Each keepWaiting call collects finished downloads and starts at most
    /// one new request.
    /// </summary>
    public class MultipleWebRequestOperation : CustomYieldInstruction
    {
        private const string ErrorFormat = "Failed request of file {0}: {1}";
        private const string SuccessFormat = "Downloaded {0} of {1}";
        private const string ERROR_MESSAGE = "Failed to download all files.";
        
        public readonly Dictionary<string, byte[]> data;
        private readonly MultipleWebRequestUpdate _updated;
        private readonly List<PendingWebRequest> _pendingRequests;
        
        private readonly string[] _requestUrls;
        private readonly int _maxConcurrentRequests;
        private int _nextRequestIndex;
        private string _errorMessage;
        
        private int Count => _requestUrls.Length;
        private int ResultsCount => data.Count;

        public override bool keepWaiting
        {
            get
            {
                // Iterates backwards so RemoveAt does not skip the next entry.
                for (int i = _pendingRequests.Count - 1; i >= 0; i--)
                {
                    PendingWebRequest pendingRequest = _pendingRequests[i];
                    
                    // Check if the request has finished
                    if (pendingRequest.value.isDone)
                    {
                        // Check if the request has resulted in an error
                        if (pendingRequest.value.result != UnityWebRequest.Result.Success)
                        {
                            Debug.LogError($"[WebRequestUtility] {string.Format(ErrorFormat, pendingRequest.url, pendingRequest.value.error)}");
                            _errorMessage = ERROR_MESSAGE;
                            // Stops at the first failure. Requests still pending are not awaited,
                            // and later URLs never start.
                            return false;
                        }
                        
                        // Get the data from the web request
                        byte[] bytes = pendingRequest.value.downloadHandler.data;
                        // Results are keyed by URL, so a URL listed twice throws here.
                        data.Add(pendingRequest.url, bytes);
                        
                        Debug.Log($"[WebRequestUtility] {string.Format(SuccessFormat, ResultsCount, Count)}");
                        _updated?.Invoke(MultipleRequestStatus.CreateSuccess(ResultsCount, Count));
                        _pendingRequests.RemoveAt(i);
                    }
                }

                // Keeps at most _maxConcurrentRequests in flight, adding one per poll.
                if (_nextRequestIndex < _requestUrls.Length && _pendingRequests.Count < _maxConcurrentRequests)
                {
                    string requestUrl = _requestUrls[_nextRequestIndex];
                    
                    UnityWebRequest request = UnityWebRequest.Get(requestUrl);
                    request.SendWebRequest();
                    
                    _pendingRequests.Add(new PendingWebRequest { url = requestUrl, value = request });
                    _nextRequestIndex++;
                }
                
                return _pendingRequests.Count > 0;
            }
        }

        public MultipleWebRequestOperation(List<PendingWebRequest> requests, string[] requestUrls, int maxConcurrentRequests, MultipleWebRequestUpdate callback = null)
        {
            _pendingRequests = requests;
            _requestUrls = requestUrls;
            _maxConcurrentRequests = maxConcurrentRequests;
            // The caller already started the first min(count, max) requests. With 5 URLs and a
            // maximum of 3, index 3 is next.
            _nextRequestIndex = Mathf.Min(requestUrls.Length, maxConcurrentRequests);

            _updated = callback;
            // Reports 0 directly, because data is created only below.
            _updated?.Invoke(MultipleRequestStatus.CreateSuccess(0, Count));
            
            data = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// Call after waiting ends. Reports an error if any request failed.
        /// </summary>
        public void SetFinished()
        {
            _updated?.Invoke(MultipleRequestStatus.CreateFinished(ResultsCount, Count, _errorMessage));
        }
    }
}
