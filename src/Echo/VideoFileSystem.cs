using Echo.Shared;
using Echo.Shared.Api;
using Echo.Shared.Content;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo
{
    /// <summary>
    /// Keeps a map from file name to type and source URL, persisted as JSON in a per-user cache
    /// file, and downloads every blob in a type's folder.
    /// </summary>
    public class VideoFileSystem : EchoSystem, IRemoteVideoProvider
    {
        [Serializable]
        private struct VideoCacheData
        {
            public VideoType type;
            public string filePath;
        }

        private const string CACHE_FILE_NAME = "Videos.cache";
        private const string VIDEO_CACHE_FOLDER = "user-videos";

        /// <summary>
        /// Not readonly, because InitializeRuntimeCache swaps in the deserialized dictionary.
        /// </summary>
        private Dictionary<string, VideoCacheData> _videoFilePathCache = new Dictionary<string, VideoCacheData>();
        private readonly Dictionary<VideoType, string> _videoContentPaths = new Dictionary<VideoType, string>
        {
            { VideoType.UserUploadedVideo, "user-uploads/videos"  }
        };

        private void Start()
        {
            // Only the instructor application loads or clears the cache on login and logout.
            if (EchoGuide.IsGuideApplication)
            {
                EchoGuide.authentication.OnAuthSuccess += OnAuthenticationSuccessful;
                EchoGuide.authentication.LoggedOut += OnLoggedOut;
            }
        }

        public void InitializeRuntimeCache(UserInOrganization user, CacheSystem cache)
        {
            if (!cache.FileExists(user, CACHE_FILE_NAME))
            {
                return;
            }
            string cachePath = cache.GetCachePathForUser(user, CACHE_FILE_NAME);
            string fileText = cache.ReadTextFromCache(cachePath);
            if (string.IsNullOrEmpty(fileText))
            {
                return;
            }

            // Replaces the whole in-memory map instead of merging. A file containing JSON "null"
            // would leave the map null.
            _videoFilePathCache = JsonConvert.DeserializeObject<Dictionary<string, VideoCacheData>>(fileText);
        }

        public void DownloadVideos(
            UserInOrganization user,
            VideoType videoType,
            MultipleWebRequestUpdate callback = null
        )
        {
            StartCoroutine(DownloadRoutineParallel(user, videoType, callback));
        }

        public string[] GetCachedFileNames()
        {
            return _videoFilePathCache.Keys.ToArray();
        }

        public string[] GetCachedFileNames(VideoType type)
        {
            List<string> fileNames = new List<string>();

            foreach (KeyValuePair<string, VideoCacheData> kvp in _videoFilePathCache)
            {
                if (kvp.Value.type == type)
                {
                    fileNames.Add(kvp.Key);
                }
            }

            return fileNames.ToArray();
        }

        public void ClearRuntimeCache()
        {
            _videoFilePathCache.Clear();
        }

        public string GetFilePathOfVideo(string fileName)
        {
            if (!_videoFilePathCache.TryGetValue(fileName, out VideoCacheData data))
            {
                return null;
            }

            return data.filePath;
        }

        public System.Collections.IEnumerator DownloadRoutineParallel(
            UserInOrganization user,
            VideoType type,
            MultipleWebRequestUpdate callback = null
        )
        {
            // Throws KeyNotFoundException for any VideoType without a folder entry; only
            // UserUploadedVideo is mapped.
            string folderName = _videoContentPaths[type];
            UnityWebRequest webRequest = AzureWebRequest.GetBlobFilePaths(user, folderName);
            yield return webRequest.SendWebRequest();
            // The response body is decrypted before the result is checked, so a failed request
            // still goes through DecryptString.
            string fileUrlsJSON = EncryptionUtility.DecryptString(webRequest.downloadHandler.text);

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("Failed to find images in folder " + folderName);
                callback?.Invoke(MultipleRequestStatus.CreateEmpty());
                yield break;
            }

            Debug.Log("Download of file names success: " + fileUrlsJSON);
            string blobStorageUrl = user.blob_storage_url;
            string sasToken = user.blob_storage_sas_token;
            string storage = user.storage;

            // Each URL is storage base URL, container, blob path, then the SAS token appended as
            // the query string.
            string[] fullUrls = JsonConvert.DeserializeObject<string[]>(fileUrlsJSON).Select(
                filePath => $"{blobStorageUrl}/{storage}/{filePath}{sasToken}"
            ).ToArray();

            MultipleWebRequestOperation operation = WebRequestUtility.GetBytesFromMultipleUrls(fullUrls, callback);
            yield return operation;

            foreach (KeyValuePair<string, byte[]> item in operation.data)
            {
                string url = item.Key;
                byte[] bytes = item.Value;
                AddLoadedBytesToCache(user, url, type, bytes);
            }
            // The operation is marked finished only after every download has been written to the
            // cache, so waiters see a filled cache.
            operation.SetFinished();
        }

        private void AddLoadedBytesToCache(
            UserInOrganization user,
            string url,
            VideoType type,
            byte[] bytes
        )
        {
            if (bytes == null || bytes.Length == 0)
            {
                Debug.LogWarning("Trying to add empty bytes to cache for url " + url);
                return;
            }

            string fileName = AzureWebRequest.GetFileNameFromAzureUrl(user, url);

            // The stored path is the remote URL, not the local file written below.
            var cache = new VideoCacheData
            {
                type = type,
                filePath = url
            };

            // A name that is already cached is skipped entirely: the bytes are not written again
            // and the cache file is not rewritten.
            if (_videoFilePathCache.TryAdd(fileName, cache))
            {
                CacheSystem cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();
                string updatedCacheList = JsonConvert.SerializeObject(_videoFilePathCache);
                string filePath = Path.Combine(VIDEO_CACHE_FOLDER, fileName);

                cacheSystem.StoreBytesToCache(user, bytes, filePath);
                // The whole map is rewritten after every new file, so the on-disk list stays in
                // step with the stored bytes.
                cacheSystem.StoreTextToCache(user, updatedCacheList, CACHE_FILE_NAME);
            }
        }

        private void OnLoggedOut()
        {
            ClearRuntimeCache();
        }

        private void OnAuthenticationSuccessful(string userName)
        {
            UserInOrganization user = EchoApp.GetSharedSystem<AuthenticationSystem>().currentUser;
            CacheSystem cache = EchoApp.GetSharedSystem<CacheSystem>();

            InitializeRuntimeCache(user, cache);
        }
    }
}
