using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo
{
    public class LicenseSystem : EchoSystem
    {
        

        [Header("Debug Options")]
        [SerializeField] public bool skipLicenseCheck = false;

        [SerializeField] private bool skipEncryption = false;
        [SerializeField] private bool forceLicenseValidation = false;
        [SerializeField] private bool forceLicenseExpired = false;

        // LicenseSpring parameters
        [Header("License Variables")]
        [SerializeField] string Shared_Key;
        [SerializeField] string API_Key;
        [SerializeField] string liveProductCode;
        [SerializeField] string developmentProductCode;

        // Current active license
        [SerializeField] private bool License_Active = false;
        [SerializeField] private bool License_Enabled = false;
        [SerializeField] private string License_Type;

        [SerializeField] private string License_Key;
        /// <summary>
        /// Holds the days left as text. It can be fractional or negative.
        /// </summary>
        [SerializeField] private string License_DaysLeftToValidateLicense;
        [SerializeField] private string License_EndDate;
        [SerializeField] private int License_ConcurrentExploreSessions = 0;
        [SerializeField] private bool License_HasOfflineLicense = false;

        /// <summary>
        /// In days, compared against TotalDays since the last online check.
        /// </summary>
        [SerializeField] private float LicenseCheckInterval = 30f;

        // Active License from API
        [SerializeField] private ActiveLicenseData ActiveLicenseDataFromAPI;

        // Events
        public event Action<string> onLicenseCheckSuccess;
        public event Action<string> onLicenseCheckFail;
        public event Action<string> onLicenseActivateSuccess;
        public event Action<string> onLicenseActivateFail;

        /// <summary>
        /// Any licensetype other than "prod" or "dev" yields an empty product code. That code is
        /// then sent to the API and leaves the cache name as just hardware id + ".cache".
        /// </summary>
        private string GetProductCodeType()
        {
            var authenticationSystem = EchoApp.GetSharedSystem<AuthenticationSystem>();
            var userType = authenticationSystem.currentUser.licensetype;
            if (userType == "prod")
            {
                return liveProductCode;
            }
            
            if (userType == "dev")
            {
                return developmentProductCode;
            }
            return string.Empty;
        }

        public void CheckNodeLicense()
        {
            if (skipLicenseCheck)
            {
                // Bypasses cache and network completely.
                onLicenseCheckSuccess("success");
                return;
            }

            // Normal check device
            try
            {
                // GetProductCodeType is evaluated inside the try, so a failure reading the current
                // user reaches the catch.
                StartCoroutine(Check_LicenseAPI(SystemInfo.deviceUniqueIdentifier, "", this.GetProductCodeType()));
            }
            catch (Exception e)
            {
                Debug.Log("[LicenseSystem] Not all licenseparameters are loaded correctly: " + e.Message);
                onLicenseCheckFail?.Invoke(e.Message);
            }
        }

        /// <summary>
        /// Unlike the upper-cased matches elsewhere, this match is exact and case-sensitive. The
        /// first match wins, and null means absent.
        /// </summary>
        public string GetCustomFieldValue(string fieldName)
        {
            foreach (var cf in ActiveLicenseDataFromAPI.custom_fields)
            {
                if (cf.name == fieldName)
                {
                    return cf.value;
                }
            }

            Debug.LogWarning("[LicenseSystem] Failed to find custom field " + fieldName + " in license data.");
            return null;
        }

        private void CheckUserLicense(string username)
        {
            StartCoroutine(CheckLicenseForUser(SystemInfo.deviceUniqueIdentifier, username, this.GetProductCodeType()));
        }

        public void ActivateLicenseKey(string LicenseKeyToActivate)
        {
            if (skipLicenseCheck)
            {
                // Bypassing also reports a check success, not onLicenseActivateSuccess, and the
                // same holds in ActivateLicenseUser.
                onLicenseCheckSuccess("success");
                return;
            }

            // Normal activate
            Debug.Log("[LicenseSystem] Activating license with key: " + LicenseKeyToActivate);
            try
            {
                StartCoroutine(Activate_LicenseAPI(SystemInfo.deviceUniqueIdentifier, LicenseKeyToActivate, this.GetProductCodeType()));
            }
            catch (Exception e)
            {
                Debug.Log("[LicenseSystem] Not all licenseparameters are loaded correctly: " + e.Message);
                onLicenseActivateFail?.Invoke(e.Message);
            }
        }

        public void ActivateLicenseUser(string username)
        {
            if (skipLicenseCheck)
            {
                onLicenseCheckSuccess("success");
                return;
            }

            StartCoroutine(Activate_LicenseForUserAPI(SystemInfo.deviceUniqueIdentifier, username, this.GetProductCodeType()));
        }

        public void DeactivateLicenseUser(string Username)
        {
        }

        public void DeactivateLicenseKey(string LicenseKeyToDeactivate)
        {
            Debug.Log("[LicenseSystem] Deactivating license with key: " + LicenseKeyToDeactivate);
            try
            {
                StartCoroutine(Deactivate_LicenseAPI(SystemInfo.deviceUniqueIdentifier, LicenseKeyToDeactivate, this.GetProductCodeType()));
            }
            catch (Exception e)
            {
                Debug.Log("[LicenseSystem] Not all licenseparameters are loaded correctly: " + e.Message);
                onLicenseActivateFail?.Invoke(e.Message);
            }
        }

        // License checks and activation REST Calls
        IEnumerator CheckLicenseForUser(string hardware_id, string username, string productcode)
        {
            Debug.Log("[LicenseSystem] Checking " + productcode +" license with user: " + username + " for device: " + hardware_id);
            
            var authenticationSystem = EchoApp.GetSharedSystem<AuthenticationSystem>();
            var currentUser = authenticationSystem.currentUser;

            var userLicenseData = new UserToActivateData
            {
                hardware_id = hardware_id,
                product = productcode,
                username = username
            };

            string checkLicenseData = JsonUtility.ToJson(userLicenseData);

            // The request is encrypted and the response decrypted under the same flag, so both
            // directions switch together.
            if (!skipEncryption)
            {
                checkLicenseData = EncryptionUtility.EncryptString(checkLicenseData);
            }
            
            var encoding = new System.Text.UTF8Encoding();
            var payload = encoding.GetBytes(checkLicenseData);

            WWWForm form = new WWWForm();

            // The empty form is needed only to build a POST. The raw upload handler replaces its
            // body with the JSON payload, encrypted unless skipEncryption is set.
            using var req = UnityWebRequest.Post(currentUser.api_url + "CheckLicense", form);
            
            req.SetRequestHeader("Ocp-Apim-Subscription-Key", currentUser.api_subscription_key);
            req.uploadHandler = new UploadHandlerRaw(payload);
            
            yield return req.SendWebRequest();
            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("[LicenseSystem] License check failed: " + req.downloadHandler.text);
                // A failed check is reported through onLicenseActivateFail, not
                // onLicenseCheckFail.
                onLicenseActivateFail?.Invoke(req.error);
            }
            else
            {
                var responseText = req.downloadHandler.text;

                if (!skipEncryption)
                {
                    responseText = EncryptionUtility.DecryptString(responseText);
                }
                
                
                Debug.Log("[LicenseSystem] License check result from API...");
                ActiveLicenseDataFromAPI = JsonUtility.FromJson<ActiveLicenseData>(responseText);
                // Stamped with today's UTC date before UpdateLicenseParameters, so the days left
                // restart at the full LicenseCheckInterval. The format must match the ParseExact
                // in UpdateLicenseParameters.
                ActiveLicenseDataFromAPI.last_online_license_check = DateTime.UtcNow.ToString("dd-MM-yyyy");
                UpdateLicenseParameters();
                onLicenseCheckSuccess?.Invoke("Login is licensed");
            }
        }

        IEnumerator Check_LicenseAPI(string hardware_id, string licensekey, string productcode)
        {
            // Check if not loaded from local storage
            if (!ActiveLicenseDataFromAPI.license_active && !ActiveLicenseDataFromAPI.license_enabled)
            {
                Debug.Log("[LicenseSystem] No licensedata loaded, checking cache...");

                var CachedData = "";

                // The cache name is hardware id + product code + ".cache". Storing, reading and
                // deleting all build it the same way and must stay in step.
                CachedData = EchoApp.GetSharedSystem<CacheSystem>().ReadTextFromCache(hardware_id + productcode + ".cache");

                // A null or empty cache leaves the data unloaded, and the key lookup below then
                // decides whether the API is called.
                if (CachedData != null)
                {
                    if (CachedData != "")
                    {
                        ActiveLicenseDataFromAPI = JsonUtility.FromJson<ActiveLicenseData>(CachedData);
                        UpdateLicenseParameters();
                    }
                }

                // Check if settings were found in cache and can be returned to continue
                float.TryParse(License_DaysLeftToValidateLicense, out float daysUntilOnlineLicenseCheck);
                if (License_Active && License_Enabled)
                {
                    Debug.Log("[LicenseSystem] Loaded from cache");
                    Debug.Log("[LicenseSystem] Validating license");
                    // Inside the interval the cached license is accepted with no network call.
                    // Offline use additionally needs the "Has Offline License" custom field.
                    if (daysUntilOnlineLicenseCheck > 0)
                    {
                        if (!EchoApp.GetSharedSystem<ConnectionSystem>().HasConnection)
                        {
                            Debug.Log("[LicenseSystem] We are offline. Checking for offline server license");
                            // Names are compared upper-cased, so any casing of "Has Offline
                            // License" matches. A value that fails bool.TryParse sets the flag to
                            // false.
                            for (int i = 0; i < ActiveLicenseDataFromAPI.custom_fields.Count; i++)
                            {
                                if (ActiveLicenseDataFromAPI.custom_fields[i].name.ToUpper() == "HAS OFFLINE LICENSE")
                                {
                                    bool.TryParse(ActiveLicenseDataFromAPI.custom_fields[i].value, out License_HasOfflineLicense);
                                }
                            }

                            // License should contain parameter: Has_Offline_license which should be TRUE
                            if (!License_HasOfflineLicense)
                            {
                                Debug.Log("[LicenseSystem] No offline server license found");
                                onLicenseCheckFail?.Invoke("NO_OFFLINE_LICENSE");
                                yield break;
                            }
                        }
                        
                        onLicenseCheckSuccess?.Invoke(ActiveLicenseDataFromAPI.license_key);
                        yield break;
                    }
                    else
                    {
                        // Online with an expired interval, execution falls through to the API
                        // check below, using the key from the cached data.
                        Debug.Log("[LicenseSystem] The DaysUntilOnlineLicenseCheck is less than 1, so we need to check if we are online to check the licensemanager");
                        if (!EchoApp.GetSharedSystem<ConnectionSystem>().HasConnection)
                        {
                            Debug.Log("[LicenseSystem] The DaysUntilOnlineLicenseCheck is less than 1, but we are offline. Need to raise error to go online to check the license.");
                            onLicenseCheckFail?.Invoke("VALIDATION_REQUIRED");
                            yield break;
                        }
                    }
                }
                
                // CheckNodeLicense always passes "", so here the key always comes from cached or
                // loaded data.
                if (licensekey == "" || licensekey == null)
                {
                    licensekey = ActiveLicenseDataFromAPI.license_key;
                }

                if (licensekey != "")
                {
                    // Now check the license key with the license API
                    Debug.Log("[LicenseSystem] Checking License API for license information...");
                    var uRL = BaseURL + "check_license?hardware_id=" + hardware_id + "&license_key=" + licensekey + "&product=" + productcode;
                    // RFC 1123 date. The same string goes into the Date header and the signed
                    // text, so both must use this one value.
                    var dateString = DateTime.UtcNow.ToString("r");

                    var signature = CreateSignature(dateString, Shared_Key);

                    // Create a new request with form.
                    using var www = UnityWebRequest.Get(uRL);
                    
                    // Set the proper headers
                    www.SetRequestHeader("Date", dateString);
                    www.SetRequestHeader("Authorization", "algorithm = \"hmac-sha256\", headers = \"date\", signature = \"" + signature + "\", apikey = \"" + API_Key + "\"");
                    www.SetRequestHeader("Content-Type", "application/json");
                    
                    yield return www.SendWebRequest();
                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        onLicenseCheckFail?.Invoke(www.downloadHandler.text);
                    }
                    else
                    {
                        // Successfuly recieved license data from API
                        var responseText = www.downloadHandler.text;

                        if (!skipEncryption)
                        {
                            responseText = EncryptionUtility.DecryptString(responseText);
                        }
                        
                        Debug.Log("[LicenseSystem] Evaluating online license information...");
                        ActiveLicenseDataFromAPI = JsonUtility.FromJson<ActiveLicenseData>(responseText);
                        // The stamp goes into the cached JSON below. The next cache load measures
                        // the interval from it.
                        ActiveLicenseDataFromAPI.last_online_license_check = DateTime.UtcNow.ToString("dd-MM-yyyy");
                        UpdateLicenseParameters();
                        // Cache the license data
                        EchoApp.GetSharedSystem<CacheSystem>().StoreTextToCache(JsonUtility.ToJson(ActiveLicenseDataFromAPI), hardware_id + productcode + ".cache");

                        if (License_Active)
                        {
                            // If no connection check if has offline license server capability
                            if (!EchoApp.GetSharedSystem<ConnectionSystem>().HasConnection)
                            {
                                // HasOfflinePhotonLicense raises onLicenseCheckFail itself, so
                                // this branch only stops.
                                if (!HasOfflinePhotonLicense())
                                {
                                    // No offline server license found
                                    yield break;
                                }
                            }

                            // We are happy to continue
                            onLicenseCheckSuccess?.Invoke(licensekey);
                        }
                        else
                        {
                            onLicenseCheckFail?.Invoke("Current license is not active.");
                        }
                    }
                }
                else
                {
                    // We need to allow the user to input the license key
                    onLicenseCheckFail?.Invoke("No licensekey available to check the license API");
                }
            }
            else
            {

                // If no connection check if has offline license server capability
                if (!EchoApp.GetSharedSystem<ConnectionSystem>().HasConnection)
                {
                    if (!HasOfflinePhotonLicense())
                    {
                        // No offline server license found
                        yield break;
                    }
                }

                // License parameter loaded from cache and already evaluated
                onLicenseCheckSuccess?.Invoke(ActiveLicenseDataFromAPI.license_key);
            }
        }

        /// <summary>
        /// Returns false and raises onLicenseCheckFail unless a "Has Offline License" field parses
        /// as true. If no field has that name, the earlier value of License_HasOfflineLicense
        /// stands.
        /// </summary>
        bool HasOfflinePhotonLicense()
        {
            for (int i = 0; i < ActiveLicenseDataFromAPI.custom_fields.Count; i++)
            {
                if (ActiveLicenseDataFromAPI.custom_fields[i].name.ToUpper() == "HAS OFFLINE LICENSE")
                {
                    bool.TryParse(ActiveLicenseDataFromAPI.custom_fields[i].value, out License_HasOfflineLicense);
                }
            }
            
            // License should contain parameter: Has_Offline_license which should be TRUE
            if (!License_HasOfflineLicense)
            {
                onLicenseCheckFail?.Invoke("NO_OFFLINE_LICENSE");
                return false;
            }

            return true;
        }        

        IEnumerator Activate_LicenseForUserAPI(string hardware_id, string username, string productcode)
        {
            Debug.Log("[LicenseSystem] Activating " + productcode +  " license with user: " + username + " for device: " + hardware_id);
            
            var authenticationSystem = EchoApp.GetSharedSystem<AuthenticationSystem>();
            var currentUser = authenticationSystem.currentUser;

            var userLicenseData = new UserToActivateData
            {
                hardware_id = hardware_id,
                product = productcode,
                username = username
            };

            string checkLicenseData = JsonUtility.ToJson(userLicenseData);

            if (!skipEncryption)
            {
                checkLicenseData = EncryptionUtility.EncryptString(checkLicenseData);
            }
            
            var encoding = new System.Text.UTF8Encoding();
            var payload = encoding.GetBytes(checkLicenseData);

            WWWForm form = new WWWForm();

            using var req = UnityWebRequest.Post(currentUser.api_url + "ActivateLicense", form);
            
            req.SetRequestHeader("Ocp-Apim-Subscription-Key", currentUser.api_subscription_key);
            req.uploadHandler = new UploadHandlerRaw(payload);
            
            yield return req.SendWebRequest();

            // Any response text containing "error" counts as failure even with HTTP success. It is
            // tested on the raw text, before decryption.
            if (req.result != UnityWebRequest.Result.Success || req.downloadHandler.text.Contains("error"))
            {
                Debug.Log("[LicenseSystem] Activation failed: " + req.downloadHandler.text);
                onLicenseActivateFail?.Invoke(req.error);
            }
            else
            {
                var responseText = req.downloadHandler.text;
                
                if (!skipEncryption)
                {
                    responseText = EncryptionUtility.DecryptString(responseText);
                }
                
                try
                {
                    ActiveLicenseDataFromAPI = JsonUtility.FromJson<ActiveLicenseData>(responseText);
                }
                catch (Exception e)
                {
                    Debug.Log($"[LicenseSystem] There was a problem activating the license: {e.Message}");
                    onLicenseActivateFail?.Invoke(e.Message);
                    yield break;
                }

                Debug.Log("[LicenseSystem] Activated for user: " + username);

                // Check the license again for new cache
                CheckUserLicense(username);
            }
        }

        IEnumerator Activate_LicenseAPI(string hardware_id, string licensekey, string productcode)
        {
            Debug.Log("[LicenseSystem] Activating " + productcode +  " license with key: " + licensekey + " for device: " + hardware_id);

            var uRL = BaseURL + "activate_license";
            var dateString = DateTime.UtcNow.ToString("r");

            var signature = CreateSignature(dateString, Shared_Key);

            var userLicenseData = new LicensekeyToActivateData
            {
                hardware_id = hardware_id,
                product = productcode,
                license_key = licensekey
            };

            string checkLicenseData = JsonUtility.ToJson(userLicenseData);
            
            if (!skipEncryption)
            {
                checkLicenseData = EncryptionUtility.EncryptString(checkLicenseData);
            }
            
            var encoding = new System.Text.UTF8Encoding();
            var payload = encoding.GetBytes(checkLicenseData);

            WWWForm form = new WWWForm();

            // Create a new request with form.
            using var wwwActivate = UnityWebRequest.Post(uRL, form);
            
            // Set the proper headers
            wwwActivate.uploadHandler = new UploadHandlerRaw(payload);
            wwwActivate.SetRequestHeader("Date", dateString);
            wwwActivate.SetRequestHeader("Authorization", "algorithm = \"hmac-sha256\", headers = \"date\", signature = \"" + signature + "\", apikey = \"" + API_Key + "\"");
            wwwActivate.SetRequestHeader("Content-Type", "application/json");
            
            yield return wwwActivate.SendWebRequest();

            if (wwwActivate.result != UnityWebRequest.Result.Success)
            {
                onLicenseActivateFail?.Invoke(wwwActivate.downloadHandler.text);
            }
            else
            {
                // Successfuly activated license
                var responseText = wwwActivate.downloadHandler.text;
                if (!skipEncryption)
                {
                    responseText = EncryptionUtility.DecryptString(responseText);
                }
                
                Debug.Log("[LicenseSystem] Activated with key: " + licensekey);
                // Raised before the follow-up check. Listeners therefore run while the license
                // data and cache still hold the old values, and a failed follow-up is only logged.
                onLicenseActivateSuccess?.Invoke(licensekey);

                // Need to retreive license information from API to cache it
                uRL = BaseURL + "check_license?hardware_id=" + hardware_id + "&license_key=" + licensekey + "&product=" + productcode;
                dateString = DateTime.UtcNow.ToString("r");

                signature = CreateSignature(dateString, Shared_Key);

                // Create a new request with form.
                using var wwwCheck = UnityWebRequest.Get(uRL);
                // Set the proper headers
                wwwCheck.SetRequestHeader("Date", dateString);
                wwwCheck.SetRequestHeader("Authorization", "algorithm = \"hmac-sha256\", headers = \"date\", signature = \"" + signature + "\", apikey = \"" + API_Key + "\"");
                wwwCheck.SetRequestHeader("Content-Type", "application/json");
                
                yield return wwwCheck.SendWebRequest();
                
                if (wwwCheck.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log("[LicenseSystem] Failed to retreive license information to write to cache: " + wwwCheck.downloadHandler.text);
                }
                else
                {
                    // Successfuly activated license from API
                    responseText = wwwCheck.downloadHandler.text;
                    
                    if (!skipEncryption)
                    {
                        responseText = EncryptionUtility.DecryptString(responseText);
                    }
                    
                    ActiveLicenseDataFromAPI = JsonUtility.FromJson<ActiveLicenseData>(responseText);
                    ActiveLicenseDataFromAPI.last_online_license_check = DateTime.UtcNow.ToString("dd-MM-yyyy");
                    UpdateLicenseParameters();
                    // Cache the license data
                    var fileName = hardware_id + productcode + ".cache";

                    EchoApp.GetSharedSystem<CacheSystem>().StoreTextToCache(JsonUtility.ToJson(ActiveLicenseDataFromAPI), fileName);
                }
            }
        }

        IEnumerator Deactivate_LicenseAPI(string hardware_id, string licensekey, string productcode)
        {
            Debug.Log("[LicenseSystem] Deactivating " + productcode + " license with key: " + licensekey + " for device: " + hardware_id);

            // The identifiers are sent both in the query string and in the body.
            var uRL = BaseURL + "deactivate_license?hardware_id=" + hardware_id + "&license_key=" + licensekey + "&product=" + productcode;
            var dateString = DateTime.UtcNow.ToString("r");

            var signature = CreateSignature(dateString, Shared_Key);

            var userLicenseData = new LicensekeyToActivateData
            {
                hardware_id = hardware_id,
                product = productcode,
                license_key = licensekey
            };

            string checkLicenseData = JsonUtility.ToJson(userLicenseData);

            if (!skipEncryption)
            {
                checkLicenseData = EncryptionUtility.EncryptString(checkLicenseData);
            }
            
            var encoding = new System.Text.UTF8Encoding();
            var payload = encoding.GetBytes(checkLicenseData);

            WWWForm form = new WWWForm();

            // Create a new request with form.
            using var wwwDeactivate = UnityWebRequest.Post(uRL, form);
            // Set the proper headers
            wwwDeactivate.uploadHandler = new UploadHandlerRaw(payload);
            wwwDeactivate.SetRequestHeader("Date", dateString);
            wwwDeactivate.SetRequestHeader("Authorization", "algorithm = \"hmac-sha256\", headers = \"date\", signature = \"" + signature + "\", apikey = \"" + API_Key + "\"");
            wwwDeactivate.SetRequestHeader("Content-Type", "application/json");
            
            yield return wwwDeactivate.SendWebRequest();
            
            if (wwwDeactivate.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("[LicenseSystem] Deactivation of license " + licensekey + " failed: " + wwwDeactivate.downloadHandler.text);
            }
            else
            {
                Debug.Log("[LicenseSystem] License deactivated with key: " + licensekey);
                // Clear cache (remove cache file) for fresh login
                EchoApp.GetSharedSystem<CacheSystem>().DeleteCacheFile(hardware_id + productcode + ".cache");
            }
        }

        // License Utility Code
        public static string CreateSignature(string date, string sharedKey)
        {
            // The signing text is "licenseSpring", a newline, then "date: " plus the date. It is
            // HMAC-SHA256 keyed with the ASCII bytes of the shared key, so the 32-byte hash always
            // encodes to 44 Base64 characters.
            return EncodeSignature(BaseSigningString(date), sharedKey);
        }

        private static string BaseSigningString(string date)
        {
            return "licenseSpring\n" +
                   "date: " + date;
        }

        private static string EncodeSignature(string signingString, string sharedKey)
        {
            // ASCII encoding turns any non-ASCII character of the key into '?', so such a key
            // signs differently from its UTF-8 form.
            var sharedKeyBytes = System.Text.Encoding.ASCII.GetBytes(sharedKey);
            HMACSHA256 sha256 = new HMACSHA256(sharedKeyBytes);

            var bytes = System.Text.Encoding.ASCII.GetBytes(signingString);
            return Convert.ToBase64String(sha256.ComputeHash(bytes));
        }

        private void UpdateLicenseParameters()
        {
            License_Enabled = ActiveLicenseDataFromAPI.license_enabled;
            License_Type = ActiveLicenseDataFromAPI.license_type;
            License_Key = ActiveLicenseDataFromAPI.license_key;

            var lastCheck = ActiveLicenseDataFromAPI.last_online_license_check;
            if (lastCheck != "" && lastCheck != null)
            {
                // The last check is stored as a date only, so this counts from midnight UTC of
                // that day. Example: interval 30 and a check stamped 10 days ago at midnight gives
                // about 20 days left; later in the same day it is a fraction below 20.
                var daysSinceLastCheck = (DateTime.UtcNow - DateTime.ParseExact(lastCheck, "dd-MM-yyyy", null)).TotalDays;
                // Kept as a string and read back with float.TryParse. Both use the current
                // culture, so they agree on one machine. When lastCheck is empty, the previous
                // value is kept.
                License_DaysLeftToValidateLicense = (LicenseCheckInterval - daysSinceLastCheck).ToString();

                if (forceLicenseValidation)
                {
                    // "0" fails the "> 0" test in Check_LicenseAPI, so every check from the cache
                    // must go online.
                    License_DaysLeftToValidateLicense = "0";
                }
            }

            // DateTime.Parse uses the current culture and throws on null. The round trip through
            // "dd-MM-yyyy" drops the time of day, so the end date counts from its midnight.
            License_EndDate = DateTime.Parse(ActiveLicenseDataFromAPI.validity_period).ToString("dd-MM-yyyy");

            for (int i = 0; i < ActiveLicenseDataFromAPI.custom_fields.Count; i++)
            {
                // An unparseable "Concurrent Explore" value sets the session count to 0. When
                // several fields match, the last one wins.
                if (ActiveLicenseDataFromAPI.custom_fields[i].name.ToUpper() == "CONCURRENT EXPLORE")
                {
                    int.TryParse(ActiveLicenseDataFromAPI.custom_fields[i].value, out License_ConcurrentExploreSessions);
                }
            }

            // An end date of today is already negative after midnight UTC, so the license turns
            // inactive on its end date itself.
            var daysUntilEnd = (DateTime.ParseExact(License_EndDate, "dd-MM-yyyy", null) - DateTime.UtcNow).TotalDays;
            // Active needs both the API flag and an end date not yet passed. forceLicenseExpired
            // below overrides both.
            if (!ActiveLicenseDataFromAPI.license_active || daysUntilEnd < 0)
            {
                License_Active = false;
            }
            else
            {
                License_Active = true;
            }

            if (forceLicenseExpired)
            {
                License_Active = false;
            }
        }

        private readonly string BaseURL = "https://api.licensespring.com/api/v4/";

        // Code from licensespring to use API for license management
        #region Model

        [Serializable]
        public class CustomerData
        {
            public string email;
            public string company_name;
            public string reference;
            public string phone;
            public string first_name;
            public string last_name;
            public string customer_account;
        }

        [Serializable]
        public class ProductDetailData
        {
            public string product_id;
            public string product_name;
            public string short_code;
            public string authorization_method;
        }

        [Serializable]
        public class CustomFieldData
        {
            public string name;
            public string value;
        }

        [Serializable]
        public class ProductFeatureData
        {
            public string code;
            public string name;
            public string feature_type;
            public string expiry_date;
        }

        [Serializable]
        public class ActiveLicenseData
        {
            /// <summary>
            /// Set locally after each online response, in "dd-MM-yyyy".
            /// </summary>
            public string last_online_license_check;
            public bool license_enabled;
            public bool license_active;
            public string license_type;
            public string license_key;
            public bool is_trial;
            public List<ProductFeatureData> product_features;
            public string id;
            public string order_store_id;
            public string maintenance_period;
            public string validity_period;
            public List<CustomFieldData> custom_fields;
            public string max_activations;
            public bool allow_unlimited_activations;
            public string times_activated;
            public string start_date;
            public CustomerData customer;
            public bool allow_overages;
            public string max_overages;
            public bool prevent_vm;
            public bool is_floating_cloud;
            public int floating_timeout;
            public int transfer_count;
            public ProductDetailData product_details;
            public bool can_borrow;
            public string device_id;
        }

        [Serializable]
        public class LicensekeyToActivateData
        {
            public string license_key;
            public string hardware_id;
            public string product;
        }

        [Serializable]
        public class UserToActivateData
        {
            public string username;
            public string password;
            public string hardware_id;
            public string product;
        }

        #endregion
    }
}
