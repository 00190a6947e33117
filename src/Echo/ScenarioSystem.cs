using System;
using System.Collections;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Echo.Networking;
using Echo.Shared.Api;
using Echo.Scenario;

namespace Echo
{
    /// <summary>
    /// Keeps scenarios, templates and creation data, loads them from cache or the web service, and
    /// sends upload, delete and publish requests.
    /// </summary>
    public class ScenarioSystem : EchoSystem
    {
        public ScenarioData[] loadedScenarios;
        public ScenarioCreationData[] loadedScenarioCreationData;
        public ScenarioData[] loadedScenarioTemplates;

        /// <summary>
        /// The most recently selected scenario to open / play.
        /// </summary>
        public ScenarioData SelectedScenario { get; private set; }

        private string _cachedScenariosJson;
        private string _downloadedScenarioJson;
        private string _cachedTemplatesJson;
        private string _downloadedTemplatesJson;
        private string _cachedScenarioCreationDataJson;
        private string _downloadedScenarioCreationDataJson;

        private const string SCENARIO_CACHE_FILE_NAME = "Scenario.cache";
        private const string TEMPLATE_CACHE_FILE_NAME = "ScenarioTemplate.cache";
        private const string CREATION_DATA_CACHE_FILE_NAME = "ScenarioCreationData.cache";

        public void SetSelectedScenario(ScenarioData scenarioData)
        {
            SelectedScenario = scenarioData;
        }

        /// <summary>
        /// Update the SelectedScenario with newly loaded data of the scenario with the same identifier.
        /// </summary>
        public void RefreshSelectedScenario()
        {
            // Throws when nothing has been selected; with no match the selection becomes an empty
            // ScenarioData.
            SelectedScenario = GetScenarioByIdentifier(SelectedScenario.scenarioIdentifier);
        }

        /// <summary>
        /// Returns the first match; when there is none, returns a new empty ScenarioData rather
        /// than null.
        /// </summary>
        public ScenarioData GetScenarioByIdentifier(string scenarioIdentifier)
        {
            if (loadedScenarios == null)
            {
                return new ScenarioData();
            }

            for (int i = 0; i < loadedScenarios.Length; i++)
            {
                if (loadedScenarios[i].scenarioIdentifier == scenarioIdentifier)
                {
                    return loadedScenarios[i];
                }
            }

            //If we have reached the end without returning anything, return empty data.
            return new ScenarioData();
        }

        /// <summary>
        /// Title matching dereferences scenarioContent.meta, so every loaded entry needs both set.
        /// </summary>
        public ScenarioData GetScenarioByTitle(string scenarioTitle)
        {
            if (loadedScenarios == null)
            {
                return new ScenarioData();
            }

            for (int i = 0; i < loadedScenarios.Length; i++)
            {
                if (loadedScenarios[i].scenarioContent.meta.title == scenarioTitle)
                {
                    return loadedScenarios[i];
                }
            }

            //If we have reached the end without returning anything, return empty data.
            return new ScenarioData();
        }

        public ScenarioCreationData GetCreationDataByIdentifier(string scenarioIdentifier)
        {
            if (loadedScenarioCreationData == null)
            {
                return new ScenarioCreationData();
            }

            for (int i = 0; i < loadedScenarioCreationData.Length; i++)
            {
                if(loadedScenarioCreationData[i].scenarioIdentifier == scenarioIdentifier)
                {
                    return loadedScenarioCreationData[i];
                }
            }

            //If we have reached the end without returning anything, return empty data.
            return new ScenarioCreationData();
        }

        public ScenarioData GetTemplateByTitle(string templateTitle)
        {
            if (loadedScenarioTemplates == null)
            {
                return new ScenarioData();
            }

            for (int i = 0; i < loadedScenarioTemplates.Length; i++)
            {
                if (loadedScenarioTemplates[i].scenarioContent.meta.title == templateTitle)
                {
                    return loadedScenarioTemplates[i];
                }
            }

            //If we have reached the end without returning anything, return empty data.
            return new ScenarioData();
        }

        public void DownloadScenarios(UserInOrganization user, bool publishedOnly, Action<DataRequestResult<ScenarioData[]>> callback = null)
        {
            StartCoroutine(DownloadScenariosRoutine(user, publishedOnly, callback));
        }

        public void DownloadCreationData(UserInOrganization user, Action<DataRequestResult<ScenarioCreationData[]>> callback = null)
        {
            StartCoroutine(DownloadCreationDataRoutine(user, callback));
        }

        public void DownloadTemplates(UserInOrganization user, Action<DataRequestResult<ScenarioData[]>> callback = null)
        {
            StartCoroutine(DownloadTemplatesRoutine(user, callback));
        }

        /// <summary>
        /// A missing file and an empty file report the same error text.
        /// </summary>
        public void LoadScenariosFromFileCache(UserInOrganization user, Action<DataRequestResult<ScenarioData[]>> callback)
        {
            var cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();

            if (!cacheSystem.FileExists(user, SCENARIO_CACHE_FILE_NAME))
            {
                Debug.Log("[ScenarioSystem] No scenario list in cache");
                callback?.Invoke(DataRequestResult<ScenarioData[]>.CreateError("No scenario list in cache"));
                return;
            }

            string cachePath = cacheSystem.GetCachePathForUser(user, SCENARIO_CACHE_FILE_NAME);
            string scenarioListJson = cacheSystem.ReadTextFromCache(cachePath);

            if (string.IsNullOrEmpty(scenarioListJson))
            {
                Debug.LogError("[ScenarioSystem] Failed to read scenario list from cache.");
                callback?.Invoke(DataRequestResult<ScenarioData[]>.CreateError("No scenario list in cache"));
                return;
            }

            Debug.Log("[ScenarioSystem] Successfully read cached scenario list");
            _cachedScenariosJson = scenarioListJson;
            LoadScenariosFromJson(_cachedScenariosJson, callback);
        }

        /// <summary>
        /// To be used after already having called DownloadScenarios, to first
        /// cache the downloaded scenario list and then to load the cached list.
        /// </summary>
        public void LoadAndSaveScenariosFromDownloadedJson(UserInOrganization user)
        {
            var cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();
            cacheSystem.StoreTextToCache(user, _downloadedScenarioJson, SCENARIO_CACHE_FILE_NAME);
            LoadScenariosFromJson(_downloadedScenarioJson);
        }

        /// <summary>
        /// Templates use the same list parser as scenarios, so both share the ScenarioData shape.
        /// </summary>
        public IEnumerator DownloadTemplatesRoutine(UserInOrganization user, Action<DataRequestResult<ScenarioData[]>> callback = null)
        {
            using (UnityWebRequest request = ScenarioWebRequest.Get(user, "GetScenarioTemplateList"))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"[ScenarioSystem] Failed retrieving scenario template list {request.error}");
                    callback?.Invoke(DataRequestResult<ScenarioData[]>.CreateError(request.error));
                    yield break;
                }

                Debug.Log("[ScenarioSystem] Successfully downloaded scenario template list");
                _downloadedTemplatesJson = EncryptionUtility.DecryptString(request.downloadHandler.text);
                LoadScenarioTemplatesFromJson(_downloadedTemplatesJson, callback);
            }
        }

        /// <summary>
        /// publishedOnly selects the endpoint; both results go into loadedScenarios and replace the
        /// previous list.
        /// </summary>
        public IEnumerator DownloadScenariosRoutine(UserInOrganization user, bool publishedOnly = false, Action<DataRequestResult<ScenarioData[]>> callback = null)
        {
            string functionName = publishedOnly ? "GetPublishedScenarioList" : "GetScenarioList";
            using (UnityWebRequest request = ScenarioWebRequest.Get(user, functionName))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"[ScenarioSystem] Failed retrieving scenario list {request.error}");
                    callback?.Invoke(DataRequestResult<ScenarioData[]>.CreateError(request.error));
                    yield break;
                }

                Debug.Log("[ScenarioSystem] Successfully downloaded scenario list");
                _downloadedScenarioJson = EncryptionUtility.DecryptString(request.downloadHandler.text);
                LoadScenariosFromJson(_downloadedScenarioJson, callback);
            }
        }

        public IEnumerator DownloadCreationDataRoutine(UserInOrganization user, Action<DataRequestResult<ScenarioCreationData[]>> callback = null)
        {
            using (UnityWebRequest request = ScenarioWebRequest.Get(user, "GetScenarioCreationDataList"))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"[ScenarioSystem] Failed retrieving scenario creation data {request.error}");
                    callback?.Invoke(DataRequestResult<ScenarioCreationData[]>.CreateError(request.error));
                    yield break;
                }

                Debug.Log("[ScenarioSystem] Successfully downloaded scenario creation data");
                _downloadedScenarioCreationDataJson = EncryptionUtility.DecryptString(request.downloadHandler.text);
                LoadScenarioCreationDataFromJson(_downloadedScenarioCreationDataJson, callback);
            }
        }

        /// <summary>
        /// scenario_content is embedded as a JSON string inside the body, so the server receives
        /// nested JSON text rather than an object.
        /// </summary>
        public IEnumerator UploadScenarioRoutine(UserInOrganization user, ScenarioData data, Action<RequestResult> callback = null)
        {
            var jObject = new JObject()
            {
                ["database_name"]         = user.database_name,
                ["database_user"]         = user.database_user,
                ["database_password"]     = user.database_password,
                ["database_environment"]  = user.licensetype,
                ["scenario_identifier"]   = data.scenarioIdentifier,
                ["model_identifier"]      = data.modelIdentifier,
                ["scenario_content"]      = JsonConvert.SerializeObject(data.scenarioContent, Formatting.None),
            };
            string jsonString = jObject.ToString(Formatting.None);

            yield return ScenarioRequestRoutine(user, jsonString, "UploadScenario", callback);
        }

        public IEnumerator UploadTemplateRoutine(UserInOrganization user, ScenarioData data, Action<RequestResult> callback = null)
        {
            var jObject = new JObject()
            {
                ["database_name"] = user.database_name,
                ["database_user"] = user.database_user,
                ["database_password"] = user.database_password,
                ["database_environment"] = user.licensetype,
                ["scenario_identifier"] = data.scenarioIdentifier,
                ["model_identifier"] = data.modelIdentifier,
                ["scenario_content"] = JsonConvert.SerializeObject(data.scenarioContent, Formatting.None),
            };
            string jsonString = jObject.ToString(Formatting.None);

            yield return ScenarioRequestRoutine(user, jsonString, "UploadScenarioTemplate", callback);
        }

        /// <summary>
        /// Creation data carries no model identifier, unlike scenarios and templates.
        /// </summary>
        public IEnumerator UploadCreationDataRoutine(UserInOrganization user, ScenarioCreationData data, Action<RequestResult> callback = null)
        {
            var jObject = new JObject()
            {
                ["database_name"] = user.database_name,
                ["database_user"] = user.database_user,
                ["database_password"] = user.database_password,
                ["database_environment"] = user.licensetype,
                ["scenario_identifier"] = data.scenarioIdentifier,
                ["scenario_content"] = JsonConvert.SerializeObject(data.scenarioContent, Formatting.None),
            };
            string jsonString = jObject.ToString(Formatting.None);

            yield return ScenarioRequestRoutine(user, jsonString, "UploadScenarioCreationData", callback);
        }

        public IEnumerator DeleteScenarioRoutine(UserInOrganization user, string scenarioIdentifier, Action<RequestResult> callback = null)
        {
            var jObject = new JObject()
            {
                ["database_name"] = user.database_name,
                ["database_user"] = user.database_user,
                ["database_password"] = user.database_password,
                ["database_environment"] = user.licensetype,
                ["scenario_identifier"] = scenarioIdentifier,
            };
            string jsonString = jObject.ToString(Formatting.None);

            yield return ScenarioRequestRoutine(user, jsonString, "DeleteScenario", callback);
        }

        public IEnumerator DeleteTemplateRoutine(UserInOrganization user, string scenarioIdentifier, Action<RequestResult> callback = null)
        {
            var jObject = new JObject()
            {
                ["database_name"] = user.database_name,
                ["database_user"] = user.database_user,
                ["database_password"] = user.database_password,
                ["database_environment"] = user.licensetype,
                ["scenario_identifier"] = scenarioIdentifier,
            };
            string jsonString = jObject.ToString(Formatting.None);

            yield return ScenarioRequestRoutine(user, jsonString, "DeleteScenarioTemplate", callback);
        }

        public IEnumerator DeleteCreationDataRoutine(UserInOrganization user, string scenarioIdentifier, Action<RequestResult> callback = null)
        {
            var jObject = new JObject()
            {
                ["database_name"] = user.database_name,
                ["database_user"] = user.database_user,
                ["database_password"] = user.database_password,
                ["database_environment"] = user.licensetype,
                ["scenario_identifier"] = scenarioIdentifier,
            };
            string jsonString = jObject.ToString(Formatting.None);

            yield return ScenarioRequestRoutine(user, jsonString, "DeleteScenarioCreationData", callback);
        }

        public IEnumerator PublishRoutine(UserInOrganization user, string scenarioIdentifier, Action<RequestResult> callback = null)
        {
            var jObject = new JObject()
            {
                ["database_name"] = user.database_name,
                ["database_user"] = user.database_user,
                ["database_password"] = user.database_password,
                ["database_environment"] = user.licensetype,
                ["scenario_identifier"] = scenarioIdentifier,
            };
            string jsonString = jObject.ToString(Formatting.None);

            yield return ScenarioRequestRoutine(user, jsonString, "PublishScenario", callback);
        }

        public IEnumerator UnPublishRoutine(UserInOrganization user, string scenarioIdentifier, Action<RequestResult> callback = null)
        {
            var jObject = new JObject()
            {
                ["database_name"] = user.database_name,
                ["database_user"] = user.database_user,
                ["database_password"] = user.database_password,
                ["database_environment"] = user.licensetype,
                ["scenario_identifier"] = scenarioIdentifier,
            };
            string jsonString = jObject.ToString(Formatting.None);

            yield return ScenarioRequestRoutine(user, jsonString, "UnPublishScenario", callback);
        }

        /// <summary>
        /// Shared POST for every write endpoint; the callback gets an error from the request or a
        /// success, and the response body is only logged.
        /// </summary>
        private IEnumerator ScenarioRequestRoutine(UserInOrganization user, string jsonString, string functionName, Action<RequestResult> callback)
        {
            using (UnityWebRequest request = ScenarioWebRequest.Post(user, jsonString, functionName))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"[AzureDatabaseManager] Failed request: {request.url}, text {request.error}");
                    callback?.Invoke(RequestResult.CreateError(request.error));
                    yield break;
                }

                Debug.Log($"[AzureDatabaseManager] Successful request.\n" + EncryptionUtility.DecryptString(request.downloadHandler.text));
                callback?.Invoke(RequestResult.CreateSuccess());
            }
        }

        /// <summary>
        /// The local variable shadows the field, so this. is needed to store the result.
        /// </summary>
        private void LoadScenariosFromJson(string scenarioListJson, Action<DataRequestResult<ScenarioData[]>> callback = null)
        {
            ScenarioData[] loadedScenarios = ScenarioJsonUtility.GetScenarioListFromJson(scenarioListJson);
            this.loadedScenarios = loadedScenarios;

            callback?.Invoke(DataRequestResult<ScenarioData[]>.CreateSuccess(loadedScenarios));
        }

        private void LoadScenarioTemplatesFromJson(string scenarioTemplateListJson, Action<DataRequestResult<ScenarioData[]>> callback = null)
        {
            ScenarioData[] loadedScenarioTemplates = ScenarioJsonUtility.GetScenarioListFromJson(scenarioTemplateListJson);
            this.loadedScenarioTemplates = loadedScenarioTemplates;

            callback?.Invoke(DataRequestResult<ScenarioData[]>.CreateSuccess(loadedScenarioTemplates));
        }

        private void LoadScenarioCreationDataFromJson(string downloadedScenarioCreationDataJson, Action<DataRequestResult<ScenarioCreationData[]>> callback = null)
        {
            var creationDataArray = ScenarioJsonUtility.GetScenarioCreationDataFromJson(downloadedScenarioCreationDataJson);
            this.loadedScenarioCreationData = creationDataArray;

            callback?.Invoke(DataRequestResult<ScenarioCreationData[]>.CreateSuccess(creationDataArray));
        }
    }
}
