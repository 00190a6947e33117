using System.Text;
using Echo.Shared;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.Networking;
using DatabaseConnectionParameters = Echo.Shared.Settings.EditorUserLogin.DatabaseCredentials;

namespace Echo.Networking
{
    /// <summary>
    /// Both methods send a POST whose body is the encrypted JSON as UTF-8 bytes, with the
    /// subscription key in the APIM header. The caller still has to send the request.
    /// </summary>
    public static class ScenarioWebRequest
    {
        /// <summary>
        /// Get is still a POST request. Its body carries the user's encrypted database connection
        /// parameters.
        /// </summary>
        public static UnityWebRequest Get(UserInOrganization user, string apiFunction)
        {
            string jsonString = JsonUtility.ToJson(new DatabaseConnectionParameters
            {
                database_name = user.database_name,
                database_password = user.database_password,
                database_user = user.database_user,
                database_environment = user.licensetype
            });

            jsonString = EncryptionUtility.EncryptString(jsonString);
            
            Encoding encoding = new UTF8Encoding();
            var data = encoding.GetBytes(jsonString);

            // The empty WWWForm only creates the request. The upload handler is replaced with the
            // raw encrypted body right after.
            var request = UnityWebRequest.Post(user.api_url + apiFunction, new WWWForm());
            request.uploadHandler = new UploadHandlerRaw(data);
            request.SetRequestHeader("Ocp-Apim-Subscription-Key", user.api_subscription_key);

            return request;
        }
        
        public static UnityWebRequest Post(UserInOrganization user, string jsonString, string apiFunction)
        {
            string apiDetails = user.api_url;
            string subscriptionKey = user.api_subscription_key;
            
            string api = apiDetails + apiFunction;
            
            string encryptedJsonString = EncryptionUtility.EncryptString(jsonString);
            var data = UTF8Encoding.UTF8.GetBytes(encryptedJsonString);
            var request = UnityWebRequest.Post(api, new WWWForm());
            request.uploadHandler = new UploadHandlerRaw(data);
            request.SetRequestHeader("Ocp-Apim-Subscription-Key", subscriptionKey);

            return request;
        }
    }
}
