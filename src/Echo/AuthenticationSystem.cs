using System;
using System.Collections;
using System.Text;
using Echo.Shared.Api;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo
{
    /// <summary>
    /// Verifies user credentials online when there is a connection, otherwise against the cache.
    /// </summary>
    public class AuthenticationSystem : EchoSystem
    {
        #region Publics
        /// <summary>
        /// Callback for determining when authentication is successfully verified.
        /// </summary>
        public event Action<string> OnAuthSuccess;
        
        /// <summary>
        /// Callback for determining when authentication has failed.
        /// </summary>
        public event Action<string> OnAuthFail;
        
        /// <summary>
        /// Called when user has been logged out.
        /// </summary>
        public event Action LoggedOut;
        
        /// <summary>
        /// Object that contains the current user setttings in an organization.
        /// </summary>
        public UserInOrganization currentUser;

        /// <summary>
        /// Contains a list of user which exists int organization.
        /// </summary>
        public UserInOrganization[] usersInOrganization;
        
        /// <summary>
        /// True if there's an authenticated user, false otherwise.
        /// </summary>
        public bool HasAuthenticatedUser => currentUser != null && !string.IsNullOrEmpty(currentUser.name);
        #endregion

        #region Variables
        /// <summary>
        /// Cache for storing user data list in organization.
        /// </summary>
        private const string USER_CACHE_FILE_NAME = "users.cache";

        /// <summary>
        /// Player preference for storing the organisation last logged in to.
        /// </summary>
        private const string LATEST_LOGGED_IN_ORGANISATION_KEY = "latestLoggedInOrganisation";
        #endregion
        
        #region Serialized Fields
        /// <summary>
        /// Only for debugging. Turn this on to authenticate with debug api. Setting is saved.
        /// </summary>
        [Header("Debug Options")]
        [SerializeField] private bool _useDevelopmentApi;
        #endregion

        #region Private Fields
        /// <summary>
        /// The connection system for checking if internet is available.
        /// </summary>
        private ConnectionSystem _connectionSystem;
        #endregion

        #region MonoBehaviour
        private void Awake()
        {
            // The connection system is resolved once here, so AuthenticateUser must not run before
            // Awake.
            _connectionSystem = EchoApp.GetSharedSystem<ConnectionSystem>();
        }
        #endregion

        #region External
        /// <summary>
        /// Attempts to authenticate user via internet, or via cache when there is no connection.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        public void AuthenticateUser(string username, string password)
        {
            // Connectivity is checked only once, at the call. If the connection drops mid-request,
            // the result is error 101 with no fallback to the cache.
            if (_connectionSystem.HasConnection)
            {
                StartCoroutine(OnlineAuthenticationRoutine(username, password));
                return;
            }
            StartCoroutine(OfflineAuthenticationRoutine(username, password));
        }

        /// <summary>
        /// Logs out the user.
        /// </summary>
        public void Logout()
        {
            // Only currentUser is cleared. usersInOrganization and the cached user file remain, so
            // a later offline login still works.
            currentUser = null;
            LoggedOut?.Invoke();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Authenticate user online by connecting to cloud.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>IEnumerator</returns>
        private IEnumerator OnlineAuthenticationRoutine(string username, string password)
        {
            Debug.Log("[AuthenticationSystem] Online");
            
            GetApiCredentials(out string subscriptionKey, out string url);
            // The request is disposed when the using block ends, so it must not be kept after
            // OnOnlineAuthenticationRequestFinished returns.
            using (UnityWebRequest request = UnityWebRequest.Post(url, new WWWForm()))
            {
                // prepare project credentials
                Credentials credentials = new Credentials { username = username, password = password };
                // JsonUtility writes the struct's public fields, so the JSON keys are "username"
                // and "password".
                string json = JsonUtility.ToJson(credentials);
                
                // encrypt content
                json = EncryptionUtility.EncryptString(json);
                
                // custom header
                byte[] content = new UTF8Encoding().GetBytes(json);
                // This replaces the empty form's upload handler. The body is the UTF-8 bytes of
                // the encrypted JSON string.
                request.uploadHandler = new UploadHandlerRaw(content);
                // This header is the subscription key header expected by Azure API Management.
                request.SetRequestHeader("Ocp-Apim-Subscription-Key", subscriptionKey);
                
                // post credentials for verification
                yield return request.SendWebRequest();
                
                // perform authentication from data
                OnOnlineAuthenticationRequestFinished(request, username);
            }
        }

        /// <summary>
        /// Trigger event based on the result of the web request.
        /// </summary>
        /// <param name="request">The web request.</param>
        /// <param name="username">The username.</param>
        private void OnOnlineAuthenticationRequestFinished(UnityWebRequest request, string username)
        {
            // Any transport or HTTP failure maps to error code 101.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log($"[AuthenticationSystem] Request failed: {request.error}");
                string errorMsg = "Fout bij verbinden Probeer opnieuw.\nError code 101";
                OnAuthFail?.Invoke(errorMsg);
                return;
            }
            
            // parse response data as json
            string response = request.downloadHandler.text;
            
            // decrypt content
            response = EncryptionUtility.DecryptString(response);

            // After decryption, the server signals failure with exact plain-text sentinels. Any
            // other text is treated as the user list JSON.
            switch (response)
            {
                // authentication failed - user not found
                case "User not found":
                    OnAuthFail?.Invoke("Gegevens onjuist");
                    return;
                
                // authentication failed - no credentials entered
                case "No credentials entered":
                    OnAuthFail?.Invoke("Geen gegevens ingevuld");
                    return;
                default:
                    Debug.Log($"[AuthenticationSystem] Response successful, parsing to json");
                    // attempt to load user data into object representations
                    try
                    {
                        // If parsing throws before assignment, currentUser keeps whatever value it
                        // had before this call.
                        LoadUsersFromJson(response, username);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"[AuthenticationSystem] parsing json failed. error: {ex.Message}");
                        string errorMsg = "Fout bij verwerken gegevens. Error code 102";
                        OnAuthFail?.Invoke(errorMsg);
                        return;
                    }
                    break;
            }
            
            // if user did not exist in the list, something was off with cloud authentication
            if (currentUser == null)
            {
                // here credentials were correct, but json data was formatted incorrectly
                Debug.LogError($"[AuthenticationSystem] Could not find user {username} in list of users in organization. Something went wrong in the backend.");
                string errorMsg = "Gebruikersgegevens ontbreken. Error code 103";
                OnAuthFail?.Invoke(errorMsg);
                return;
            }
            
            // if we reached this point, the user should be successfully authenticated
            Debug.Log($"[AuthenticationSystem] Successfully found current user");
            // Success is raised only after the response is cached, so a later offline login reads
            // the same data.
            try
            {
                CacheSystem cache = EchoApp.GetSharedSystem<CacheSystem>();
                // Only invalidate the cache for the guide, since the guide does lots of writes
                // while all clients(Explore and Viewer) only read.
                if (EchoGuide.IsGuideApplication)
                {
                    // This runs before the new user list is stored, so the old organisation's data
                    // is removed before the new list is written.
                    DetermineCacheValidity(cache);
                }
                // The decrypted response is stored, which is the same JSON that
                // OfflineAuthenticationRoutine parses.
                cache.StoreTextToCache(response, USER_CACHE_FILE_NAME);
                OnAuthSuccess?.Invoke(username);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AuthenticationSystem] Saving user data failed. Error: {ex.Message}");
                string errorMsg = "Fout bij opslaan gebruikersgegevens. Error code 104";
                OnAuthFail?.Invoke(errorMsg);
            }
        }

        /// <summary>
        /// When the stored latest organisation is updated to a different value, this clears the
        /// image and video runtime caches, the previous organisation's cache folder and its
        /// addressable location cache. Requires currentUser to be non-null.
        /// </summary>
        private void DetermineCacheValidity(CacheSystem cache)
        {
            // invalidate cache on organisation change
            if (PlayerPrefUtility.TryUpdateValue(LATEST_LOGGED_IN_ORGANISATION_KEY, currentUser.organization,
                out string previousOrganisation))
            {
                Debug.Log($"[Authentication] Organisation changed from {previousOrganisation} to {currentUser.organization}. Clearing cache.");
                var images = EchoApp.GetSharedSystem<ImageFileSystem>();
                var videos = EchoApp.GetSharedSystem<VideoFileSystem>();
                images.ClearRuntimeCache();
                videos.ClearRuntimeCache();
                cache.DeleteOrganisationCacheFolder(previousOrganisation);
                AddressableUtility.ClearResourceLocationCache(previousOrganisation);
            }
        }

        /// <summary>
        /// Authenticate user offline by checking cache to see if the credentials match.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>IEnumerator</returns>
        private IEnumerator OfflineAuthenticationRoutine(string username, string password)
        {
            Debug.Log("[AuthenticationSystem] Offline");

            try
            {
                // A missing or unreadable cache file is reported with the same code 102 as a JSON
                // parse failure.
                string json = EchoApp.GetSharedSystem<CacheSystem>().ReadTextFromCache(USER_CACHE_FILE_NAME);
                LoadUsersFromJson(json, username);
            }
            catch (Exception ex)
            {
                Debug.Log($"[AuthenticationSystem] parsing json failed. error: {ex.Message}");
                string errorMsg = "Fout bij verwerken gegevens. Error code 102";
                OnAuthFail?.Invoke(errorMsg);
                yield break;
            }

            // authentication here is made by checking if password matches the one from the cache
            if (currentUser != null && currentUser.password == password)
            {
                OnAuthSuccess?.Invoke(username);
            }
            else
            {
                // A wrong password leaves no user signed in.
                currentUser = null;
                string errorMsg = "Gebruikersgegevens ontbreken. Error code 103";
                OnAuthFail?.Invoke(errorMsg);
            }

            // Everything above runs synchronously inside StartCoroutine, so the auth events fire
            // before AuthenticateUser returns.
            yield return null;
        }

        /// <summary>
        /// Load the users of the organization from json and find the current user.
        /// Throws an Exception on fail and hence must be used in a try/catch block.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <param name="username">The username.</param>
        private void LoadUsersFromJson(string json, string username)
        {
            // identify data as json array
            JArray jsonArray = JArray.Parse(json);
            
            // preprocess Organization Content and plug it back into the JSON
            foreach (JObject jObject in jsonArray)
            {
                // Every array element must be a JSON object, or the cast throws and callers report
                // code 102. organization_content arrives as text holding JSON. It is parsed into
                // an object so ToObject can bind it, and empty text becomes
                // OrganizationContent.Default.
                if (jObject.ContainsKey("organization_content"))
                {
                    string orgContentJson = jObject["organization_content"].ToString();
                    jObject["organization_content"] = string.IsNullOrEmpty(orgContentJson)
                        ? JObject.FromObject(OrganizationContent.Default)
                        : JObject.Parse(orgContentJson);
                }
            }
            
            // retrieve all data about the authenticated user from objects in the array
            usersInOrganization = jsonArray.ToObject<UserInOrganization[]>();
            
            // find the current sign-in user
            currentUser = Array.Find(usersInOrganization, u => u.username == username);
        }

        /// <summary>
        /// Get the constants needed for the get request to use cloud authentication.
        /// </summary>
        /// <param name="subscriptionKey">The subscription key.</param>
        /// <param name="url">The API url.</param>
        private void GetApiCredentials(out string subscriptionKey, out string url)
        {
            // The choice of endpoint depends on this serialized flag, which is set per component
            // in the scene.
            if (_useDevelopmentApi)
            {
                subscriptionKey = "YOUR_DEV_SUBSCRIPTION_KEY";
                url = "https://api-dev.platform.example/platformfunctionsdev/Authenticate";
                return;
            }
            
            subscriptionKey = "YOUR_SUBSCRIPTION_KEY";
            url = "https://api.platform.example/platformfunctions/Authenticate";
        }
        #endregion

        #region Helper Classes
        /// <summary>
        /// The username and password for authentication.
        /// </summary>
        [Serializable]
        private struct Credentials
        {
            /// <summary>
            /// These field names become the JSON keys sent to the server, so renaming them changes
            /// the request payload.
            /// </summary>
            public string username;
            public string password;
        }
        #endregion
    }
}
