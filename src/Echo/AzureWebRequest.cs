using System;
using System.IO;
using System.Text;
using Echo.Shared.Api;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo
{
    /// <summary>
    /// These factories only build requests. The caller sends each one and owns its disposal.
    /// </summary>
    public static class AzureWebRequest
    {
        #region Constants
        /// <summary>
        /// Common url pattern for Azure endpoints (user specific)
        /// </summary>
        public const string UrlFormat = "{0}/{1}/{2}{3}";
        #endregion

        #region Static Methods
        /// <summary>
        /// Get the name of the file from the Azure url created from format.
        /// </summary>
        /// <param name="user">The user information.</param>
        /// <param name="url">The Azure url.</param>
        /// <returns>File name only (no sas token).</returns>
        /// <see cref="UrlFormat"/>
        public static string GetFileNameFromAzureUrl(UserInOrganization user, string url)
        {
            // The url must end with this user's token. For example, ".../orgA/file.png?x" with
            // token "?x" (length 2) gives "file.png". A url shorter than the token throws
            // ArgumentOutOfRangeException.
            return Path.GetFileName(url.Substring(0, url.Length - user.blob_storage_sas_token.Length));
        }

        /// <summary>
        /// Create a GET request for blob Azure storage.
        /// </summary>
        /// <param name="user">The user information.</param>
        /// <param name="fileName">The file name</param>
        /// <returns>The web request to be used in download content to app.</returns>
        public static UnityWebRequest GetBlobFile(UserInOrganization user, string fileName)
        {
            // This fills UrlFormat as blob url, then storage, then file name, with the token
            // appended directly after the name.
            return (UnityWebRequest.Get(string.Format(UrlFormat, user.blob_storage_url,
                user.storage, fileName, user.blob_storage_sas_token)));
        }

        #region Delete
        /// <summary>
        /// Create a POST request to the Azure API url to delete a blob file in the organization.
        /// </summary>
        /// <param name="user">The users information containing the API URL and Organization name.</param>
        /// <param name="fileName">The name of the file to delete without extension.</param>
        public static UnityWebRequest DeleteBlobFile(UserInOrganization user, string fileName)
        {
            JObject jObject = new JObject
            {
                ["organization_name"] = user.organization,
                ["file_name"] = fileName,
                ["environment"] = user.licensetype
            };

            // The endpoint name is appended directly, so api_url must end with its own path
            // separator.
            var url = user.api_url + "DeleteFile";
            var apiSubscriptionKey = user.api_subscription_key;
            return CreateRequest(jObject, url, apiSubscriptionKey);
        }
        #endregion

        #region Upload
        /// <summary>
        /// Create a POST request to the Azure API url to upload a new file in the organization.
        /// </summary>
        /// <param name="user">The users information containing the API URL and Organization name.</param>
        /// <param name="fileName">The file name to use, without extension.</param>
        /// <param name="fileBytes">The file bytes to upload.</param>
        public static UnityWebRequest PostBlobFile(UserInOrganization user, string fileName, byte[] fileBytes)
        {
            JObject jObject = new JObject
            {
                ["organization_name"] = user.organization,
                ["file_name"] = fileName,
                ["file_bytes"] = Convert.ToBase64String(fileBytes),
                ["environment"] = user.licensetype
            };

            var url = user.api_url + "UploadFile";
            var apiSubscriptionKey = user.api_subscription_key;
            return CreateRequest(jObject, url, apiSubscriptionKey);
        }
        #endregion
        
        #region Private paths
        /// <summary>
        /// Create a POST request to the Azure API url to get a list of all files in the organization.
        /// </summary>
        /// <param name="user">The users information containing the API URL and Organization name.</param>
        /// <param name="folderName">The name of the folder stored to the organization.</param>
        public static UnityWebRequest GetBlobFilePaths(UserInOrganization user, string folderName)
        {
            JObject jObject = new JObject
            {
                ["organization_name"] = user.organization,
                ["folder_name"] = folderName,
                ["environment"] = user.licensetype
            };

            var url = user.api_url + "GetFileList";
            var apiSubscriptionKey = user.api_subscription_key;
            return CreateRequest(jObject, url, apiSubscriptionKey);
        }
        #endregion

        private static UnityWebRequest CreateRequest(JObject data, string url, string apiSubscriptionKey)
        {
            // This uses the same scheme as authentication: an empty form whose body is replaced by
            // the UTF-8 bytes of the encrypted compact JSON.
            UnityWebRequest webRequest = UnityWebRequest.Post(url, new WWWForm());
            var json = EncryptionUtility.EncryptString(data.ToString(Newtonsoft.Json.Formatting.None));

            byte[] content = new UTF8Encoding().GetBytes(json);
            webRequest.uploadHandler = new UploadHandlerRaw(content);
            webRequest.SetRequestHeader("Ocp-Apim-Subscription-Key", apiSubscriptionKey);
            return webRequest;
        }
        #endregion
    }
}
