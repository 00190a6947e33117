using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo.Networking
{
    /// <summary>
    /// Class used for sending a web request towards a blob container.
    /// </summary>
    public class BlobContainerRequest
    {
        /// <summary> The filename of the downloaded file. </summary>
        public readonly string fileName;

        /// <summary> The downloaded file as bytes. </summary>
        public byte[] bytes { get; private set; }
        /// <summary> The downloaded file as text. </summary>
        public string text { get; private set; }

        private const string error_format = "Failed request of file {0}: {1}";
        private const string succes_format = "Downloaded {0}";
        
        private readonly string _blobStorageUrl;
        private readonly string _sasToken;
        private readonly string _storageName;

        public BlobContainerRequest(string storageName, string blobStorageUrl, string sasToken, string fileName)
        {
            _storageName = storageName;
            _blobStorageUrl = blobStorageUrl;
            _sasToken = sasToken;
            this.fileName = fileName;
        }

        /// <summary>
        /// Send the web request.
        /// </summary>
        public IEnumerator SendWebRequest()
        {
            // Builds {url}/{storageName}/{fileName}{token}. The URL must not end in '/', and the
            // token must start with '?' or be empty.
            string uri = $"{_blobStorageUrl}/{_storageName}/{fileName}{_sasToken}";
            
            using (UnityWebRequest request = UnityWebRequest.Get(uri))
            {
                yield return request.SendWebRequest();
                // On failure an error is only logged and bytes and text stay null, so callers
                // check them after the coroutine.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"[Azure] {string.Format(error_format, fileName, request.error)}");
                }
                else
                {
                    Debug.Log($"[Azure] {string.Format(succes_format, fileName)}");
                    
                    // Copied before the using block disposes the request.
                    bytes = request.downloadHandler.data;
                    text = request.downloadHandler.text;
                }
            }
        }
    }
}
