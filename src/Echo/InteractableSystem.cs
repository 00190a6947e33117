using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Api;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo
{
    /// <summary>
    /// Holds the interactables, groups and creation data last loaded from the backend or from the
    /// per-user file cache.
    /// </summary>
    public class InteractableSystem : EchoSystem
    {

        /// <summary>
        /// Null until a list is loaded. The lookups below iterate it without a null check.
        /// </summary>
        public InteractableData[] loadedInteractables;
        public InteractableGroup[] loadedInteractableGroups;
        public InteractableCreateData[] loadedCreationData;

        [SerializeField]
        private string _cachedInteractablesJson;
        [SerializeField]
        private string _downloadedInteractableJson;

        private const string CACHE_FILE_NAME = "Interactables.cache";

        public InteractableData GetInteractableByIdentifier(string interactableIdentifier)
        {
            foreach (InteractableData interactable in loadedInteractables)
            {
                bool isMatch = interactable.interactableIdentifier == interactableIdentifier;
                if (isMatch) return interactable;
            }

            // Returns the default value when no match exists. Callers tell real entries apart with
            // IsValid.
            return default;
        }

        public InteractableData[] GetInteractablesForRelation(RelationCreationData[] creationData)
        {
            // A set, so an interactable named in several relations is returned once. This relies
            // on InteractableData equality.
            HashSet<InteractableData> interactables = new HashSet<InteractableData>();
            
            foreach (RelationCreationData relation in creationData)
            {                
                InteractableData parent = GetInteractableByIdentifier(relation.parentIdentifier);

                if (parent.IsValid())
                {
                    interactables.Add(parent);
                }
                
                InteractableData child = GetInteractableByIdentifier(relation.childIdentifier);

                if (child.IsValid())
                {
                    interactables.Add(child);
                }
            }
            
            
            return interactables.ToArray();
        }

        public bool ContainsRelationsWithOtherInteractables(string interactableIdentifier, RelationCreationData[] creationData)
        {
            foreach (RelationCreationData relation in creationData)
            {
                // Check if interactable is parent in relation
                if (relation.parentIdentifier == interactableIdentifier)
                {
                    InteractableData child = GetInteractableByIdentifier(relation.childIdentifier);

                    if (child.IsValid()) return true;
                }

                // Check if interactable is child in relation
                else if (relation.childIdentifier == interactableIdentifier)
                {
                    InteractableData parent = GetInteractableByIdentifier(relation.parentIdentifier);

                    if (parent.IsValid()) return true;
                }
            }

            return false;
        }

        public void DownloadInteractables(UserInOrganization user,
            Action<DataRequestResult<InteractableData[]>> callback = null)
        {
            StartCoroutine(DownloadRoutine(user, callback));
        }
        
        public void DownloadGroups(UserInOrganization user,
            Action<DataRequestResult<InteractableGroup[]>> callback = null)
        {
            StartCoroutine(DownloadGroupsRoutine(user, callback));
        }

        public void DownloadCreateData(UserInOrganization user,
            Action<DataRequestResult<InteractableCreateData[]>> callback = null)
        {
            StartCoroutine(DownloadCreateDataRoutine(user, callback));
        }

        public void LoadInteractableListFromFileCache(UserInOrganization user,
            Action<DataRequestResult<InteractableData[]>> callback)
        {
            CacheSystem cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();

            bool fileExists = cacheSystem.FileExists(user, CACHE_FILE_NAME);
            if (!fileExists)
            {
                // Early out if there is no existing cache file
                Debug.Log($"[{nameof(InteractableSystem)}] No interactable list in cache");
                callback?.Invoke(DataRequestResult<InteractableData[]>.CreateError("No interactable list in cache"));
                return;
            }

            // The cache path is resolved only after FileExists passes. An empty file is treated as
            // a read failure below.
            string relativeCacheFilePath = cacheSystem.GetCachePathForUser(user, CACHE_FILE_NAME);

            string cachedJson = cacheSystem.ReadTextFromCache(relativeCacheFilePath);
            bool readSuccess = !string.IsNullOrEmpty(cachedJson);
            if (!readSuccess)
            {
                Debug.LogError($"[{nameof(InteractableSystem)}] Failed to read interactable list from cache.");
                callback?.Invoke(DataRequestResult<InteractableData[]>.CreateError("Failed to read interactable list from cache"));
                return;
            }
            
            Debug.Log($"[{nameof(InteractableSystem)}] Successfully read cached interactable list");
            _cachedInteractablesJson = cachedJson;
            LoadInteractableListFromJson(_cachedInteractablesJson, callback);
        }

        /// <summary>
        /// Call only after DownloadRoutine succeeded. Otherwise the stored and loaded JSON is null
        /// or stale.
        /// </summary>
        public void LoadAndSaveInteractableDataFromDownloadedJson(UserInOrganization user)
        {
            // The file is written before parsing, so malformed JSON is still cached and is seen
            // again on the next offline load.
            EchoApp.GetSharedSystem<CacheSystem>()
                .StoreTextToCache(user, _downloadedInteractableJson, CACHE_FILE_NAME);
            LoadInteractableListFromJson(_downloadedInteractableJson);
        }

        public IEnumerator DownloadRoutine(UserInOrganization user,
            Action<DataRequestResult<InteractableData[]>> callback = null)
        {
            using UnityWebRequest request = ScenarioWebRequest.Get(user, "GetInteractableList");
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[{nameof(InteractableSystem)}] Failed retrieving interactable list: {request.error}");
                // On failure the callback receives an error, and the same holds for the group and
                // creation-data routines. Callers always get a reply.
                callback?.Invoke(DataRequestResult<InteractableData[]>.CreateError($"Failed retrieving interactable list: {request.error}"));
                yield break;
            }
            
            Debug.Log($"[{nameof(InteractableSystem)}] Successfully downloaded interactable list");

            // Stored decrypted, so the file cache holds plain JSON that
            // LoadInteractableListFromFileCache parses without decrypting.
            _downloadedInteractableJson = EncryptionUtility.DecryptString(request.downloadHandler.text);

            LoadInteractableListFromJson(_downloadedInteractableJson, callback);
        }
        
        public IEnumerator DownloadGroupsRoutine(UserInOrganization user,
            Action<DataRequestResult<InteractableGroup[]>> callback = null)
        {
            using UnityWebRequest request = ScenarioWebRequest.Get(user, "GetInteractableGroupList");
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[{nameof(InteractableSystem)}] Failed retrieving interactable group list: {request.error}");
                callback?.Invoke(DataRequestResult<InteractableGroup[]>.CreateError($"Failed retrieving interactable group list: {request.error}"));
                yield break;
            }
            
            Debug.Log($"[{nameof(InteractableSystem)}] Successfully downloaded interactable group list");

            string json = EncryptionUtility.DecryptString(request.downloadHandler.text);
            LoadInteractableGroupListFromJson(json, callback);
        }

        public IEnumerator DownloadCreateDataRoutine(UserInOrganization user,
             Action<DataRequestResult<InteractableCreateData[]>> callback = null)
        {
            using UnityWebRequest request = ScenarioWebRequest.Get(user, "GetInteractableCreateDataList");
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[{nameof(InteractableSystem)}] Failed retrieving interactable creation data: {request.error}");
                callback?.Invoke(DataRequestResult<InteractableCreateData[]>.CreateError($"Failed retrieving interactable creation data: {request.error}"));
                yield break;
            }
            
            Debug.Log($"[{nameof(InteractableSystem)}] Successfully downloaded interactable creation data");

            string json = EncryptionUtility.DecryptString(request.downloadHandler.text);
            LoadInteractableCreationDataFromJson(json, callback);
        }

        private void LoadInteractableListFromJson(string interactableListJson,
            Action<DataRequestResult<InteractableData[]>> callback = null)
        {
            InteractableData[] interactables = ScenarioJsonUtility.GetInteractableListFromJson(interactableListJson);
            // Replaces the whole array, so earlier references keep the old data.
            loadedInteractables = interactables;
            callback?.Invoke(DataRequestResult<InteractableData[]>.CreateSuccess(interactables));
        }
        
        private void LoadInteractableGroupListFromJson(string interactableGroupListJson,
            Action<DataRequestResult<InteractableGroup[]>> callback = null)
        {
            InteractableGroup[] groups = ScenarioJsonUtility.GetInteractableGroupsFromJson(interactableGroupListJson);
            loadedInteractableGroups = groups;
            callback?.Invoke(DataRequestResult<InteractableGroup[]>.CreateSuccess(groups));
        }
        
        private void LoadInteractableCreationDataFromJson(string interactableCreationDataJson,
            Action<DataRequestResult<InteractableCreateData[]>> callback = null)
        {
            InteractableCreateData[] creationData = ScenarioJsonUtility.GetInteractableCreateDataFromJson(interactableCreationDataJson);
            loadedCreationData = creationData;
            callback?.Invoke(DataRequestResult<InteractableCreateData[]>.CreateSuccess(creationData));
        }
    }
}
