using System;
using System.Collections;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;

using Echo.Networking;
using Echo.Shared.Api;
using Echo.Scenario;

namespace Echo
{
    /// <summary>
    /// Keeps the model list for the current user, loaded either from the file cache or from the
    /// GetModelList request.
    /// </summary>
    public class ModelSystem : EchoSystem
    {
        public ModelData[] loadedModels;

        [SerializeField] private string _cachedModelsJson; // only for runtime inspection
        [SerializeField] private string _downloadedModelsJson; // only for runtime inspection

        private const string CACHE_FILE_NAME = "Models.cache";

        /// <summary>
        /// Returns an empty array, never null, when nothing is loaded.
        /// </summary>
        public string[] GetLoadedModelIdentifiers()
        {
            if (loadedModels == null || loadedModels.Length == 0)
            {
                return Array.Empty<string>();
            }

            return loadedModels.Select(m => m.modelIdentifier).ToArray();
        }

        public void DownloadModels(UserInOrganization user, Action<DataRequestResult<ModelData[]>> callback = null)
        {
            StartCoroutine(DownloadRoutine(user, callback));
        }

        /// <summary>
        /// The callback always fires, either with an error when the file is missing or empty or
        /// with the parsed list.
        /// </summary>
        public void LoadModelListFromFileCache(UserInOrganization user, Action<DataRequestResult<ModelData[]>> callback)
        {
            var cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();

            if (!cacheSystem.FileExists(user, CACHE_FILE_NAME))
            {
                Debug.Log("[ModelSystem] No model list in cache");
                callback?.Invoke(DataRequestResult<ModelData[]>.CreateError("No model list in cache"));
                return;
            }

            string cachePath = cacheSystem.GetCachePathForUser(user, CACHE_FILE_NAME);
            string modelListJson = cacheSystem.ReadTextFromCache(cachePath);

            if (string.IsNullOrEmpty(modelListJson))
            {
                Debug.LogError("[ModelSystem] Failed to read model list from cache.");
                callback?.Invoke(DataRequestResult<ModelData[]>.CreateError("Failed to read model list from cache"));
                return;
            }

            Debug.Log("[ModelSystem] Successfully read cached model list");
            _cachedModelsJson = modelListJson; // store in serialized field for runtime inspection
            LoadModelListFromJson(_cachedModelsJson, callback);
        }

        /// <summary>
        /// Works only after DownloadRoutine has succeeded; before that the downloaded JSON is null
        /// and is passed on as null.
        /// </summary>
        public void LoadAndSaveModelListFromDownloadedJson(UserInOrganization user)
        {
            var cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();
            cacheSystem.StoreTextToCache(user, _downloadedModelsJson, CACHE_FILE_NAME);
            LoadModelListFromJson(_downloadedModelsJson);
        }

        /// <summary>
        /// On a failed request the callback is invoked with an error result.
        /// </summary>
        public IEnumerator DownloadRoutine(UserInOrganization user, Action<DataRequestResult<ModelData[]>> callback = null)
        {
            using (UnityWebRequest request = ScenarioWebRequest.Get(user, "GetModelList"))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"[ModelSystem] Failed retrieving model list: {request.error}");
                    callback?.Invoke(DataRequestResult<ModelData[]>.CreateError($"Failed retrieving model list: {request.error}"));
                    yield break;
                }

                Debug.Log("[ModelSystem] Successfully downloaded model list");
                // The response body is encrypted and must be decrypted before parsing.
                _downloadedModelsJson = EncryptionUtility.DecryptString(request.downloadHandler.text); // store in serialized field for runtime inspection
                LoadModelListFromJson(_downloadedModelsJson, callback);
            }
        }

        private void LoadModelListFromJson(string modelListJson, Action<DataRequestResult<ModelData[]>> callback = null)
        {
            var scenarioModels = ScenarioJsonUtility.GetModelListFromJson(modelListJson);

            loadedModels = scenarioModels;

            callback?.Invoke(DataRequestResult<ModelData[]>.CreateSuccess(scenarioModels));
        }
    }
}
