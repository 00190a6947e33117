using System.Collections.Generic;
using UnityEngine.Networking;

namespace Echo.Shared.Api
{
    public static class WebRequestUtility
    {
        private const int MAX_CONCURRENT_REQUESTS = 3;
        
        public static MultipleWebRequestOperation GetBytesFromMultipleUrls(string[] downloadUrls, MultipleWebRequestUpdate callback = null)
        {
            List<PendingWebRequest> webRequests = new List<PendingWebRequest>();

            // Start downloading the initial three images
            for (int i = 0; i < downloadUrls.Length && i < MAX_CONCURRENT_REQUESTS; i++)
            {
                UnityWebRequest request = UnityWebRequest.Get(downloadUrls[i]);
                request.SendWebRequest();
                webRequests.Add(new PendingWebRequest { url =  downloadUrls[i], value = request});
            }

            // The operation resumes at min(length, 3), so the list must hold exactly the requests
            // started above, in URL order.
            return new MultipleWebRequestOperation(webRequests, downloadUrls, MAX_CONCURRENT_REQUESTS, callback); // Pass the web requests to the MultipleWebRequestOperation constructor
        }
    }
}
