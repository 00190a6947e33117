/*
 * Keeps downloaded image bytes in memory under a typed file name, mirrors newly added entries to a
 * per-user disk cache folder, and turns bytes into textures on request. After authentication
 * succeeds, the byte map is refilled from disk. Logout empties it and destroys the converted
 * textures, while a missing-cache event empties only the byte map. Single-image downloads look in
 * the byte map first and otherwise fetch from blob storage and store the result. The parallel
 * routine lists a blob folder, decrypts the listing, fetches every URL and stores each result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Echo.Shared;
using Echo.Shared.Api;
using Echo.Shared.Content;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo
{
    public class ImageFileSystem : EchoSystem, IRemoteTextureProvider
    {
        /// <summary>
        /// Keyed by typed names from GetTypedFileName: "logo.png" with a type whose int value is 3
        /// becomes "logo_3.png", so the same file name can be held once per type.
        /// </summary>
        private readonly Dictionary<string, ImageCacheData> _runtimeByteCache = new();
        /// <summary>
        /// Keyed by untyped file name, so the first type converted for a name is the one returned
        /// for it after that. Not emptied by ClearRuntimeCache, only on logout.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _textureCache = new();

        /// <summary>
        /// Blob folder for each image type; DownloadImage, DownloadRoutine and
        /// DownloadRoutineParallel index it directly, so a type not listed here throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ImageType, string> _imageContentPaths = new()
        {
            { ImageType.InteractableImage, "images/interactables" },
            { ImageType.InteractableGroupImage, "images/interactablegroups" },
            { ImageType.ModelImage, "images/models" },
            { ImageType.LogoImage, "images" },
            { ImageType.UserUploadedImage, "user-uploads/images" },
        };

        private const string IMAGE_CACHE_FOLDER = "ImageCache";


        /// <summary>
        /// Subscriptions are made only in the guide application; elsewhere the cache fills only
        /// through explicit calls.
        /// </summary>
        private void Start()
        {
            if (EchoGuide.IsGuideApplication)
            {
                EchoGuide.authentication.OnAuthSuccess += OnAuthenticationSuccessful;
                EchoGuide.authentication.LoggedOut += OnLoggedOut;
                EchoGuide.content.MissingCache += ClearRuntimeCache;
            }
        }

        /// <summary>
        /// Rebuilds the byte map from files written by AddLoadedBytesToCache, reading the type back
        /// from each file name. A name whose last underscore chunk is not an integer makes
        /// int.Parse throw, and a name already in the map makes Add throw, so calling this twice
        /// without clearing fails.
        /// </summary>
        public void InitializeRuntimeCache(UserInOrganization user, CacheSystem cache)
        {
            if (!cache.FolderExists(user, IMAGE_CACHE_FOLDER)) return;
            
            string[] fileNames = cache.GetCacheFileNamesForUser(user, IMAGE_CACHE_FOLDER);
            foreach (string typedFileName in fileNames)
            {
                string relativeCachePath = Path.Combine(IMAGE_CACHE_FOLDER, typedFileName);
                string cachePath = cache.GetCachePathForUser(user, relativeCachePath);
                byte[] bytes = cache.ReadBytesFromCache(cachePath);
                // "my_photo_4.jpg" splits into "my", "photo", "4", so the last chunk "4" gives
                // type 4 even when the name has other underscores.
                string[] splitName = Path.GetFileNameWithoutExtension(typedFileName).Split('_');
                string lastChunkInName = splitName.Last();
                int type = int.Parse(lastChunkInName);

                ImageCacheData data = new()
                {
                    type = (ImageType)type,
                    bytes = bytes
                };
               
                _runtimeByteCache.Add(typedFileName, data);
            }
        }

        /// <summary>
        /// Fire-and-forget: the coroutine runs on this component and reports progress only through
        /// the callback.
        /// </summary>
        public void DownloadImages(UserInOrganization user, ImageType type, MultipleWebRequestUpdate callback = null)
        {
            StartCoroutine(DownloadRoutineParallel(user, type, callback));
        }


        /// <summary>
        /// Only the byte map is emptied; converted textures and files on disk stay.
        /// </summary>
        public void ClearRuntimeCache()
        {
            _runtimeByteCache.Clear();
        }

        /// <summary>
        /// A name cached under two types appears twice, since both typed keys reduce to the same
        /// untyped name.
        /// </summary>
        public string[] GetCachedFileNames()
        {
            return _runtimeByteCache.Keys
                .Select(GetUntypedFileName)
                .ToArray();
        }

        public string[] GetCachedFileNames(ImageType type)
        {
            List<string> names = new();

            foreach (KeyValuePair<string, ImageCacheData> element in _runtimeByteCache)
            {
                if (element.Value.type != type) continue;
                string name = GetUntypedFileName(element.Key);
                names.Add(name);
            }

            return names.ToArray();
        }

        /// <summary>
        /// On a texture cache miss, scans the byte map for the first key whose untyped name
        /// matches, so which type wins depends on dictionary order. No match returns null and
        /// caches nothing, so a later download can still be found.
        /// </summary>
        public Texture2D GetTexture(string fileName)
        {
            if (_textureCache.TryGetValue(fileName, out Texture2D texture)) return texture;

            foreach (KeyValuePair<string, ImageCacheData> element in _runtimeByteCache)
            {
                bool isFileNameMatch = GetUntypedFileName(element.Key) == fileName;
                if (isFileNameMatch)
                {
                    texture = element.Value.bytes.BytesToTexture();
                    _textureCache.Add(fileName, texture);
                    return texture;
                }
            }

            return null;
        }

        /// <summary>
        /// The callback gets a success result, or an error carrying the request's error text.
        /// </summary>
        public IEnumerator UploadUserImageRoutine(UserInOrganization user, string fileName, byte[] fileBytes, Action<RequestResult> callback = null)
        {
            UnityWebRequest request = AzureWebRequest.PostBlobFile(user, fileName, fileBytes);
            yield return request.SendWebRequest();
            callback?.Invoke(request.result == UnityWebRequest.Result.Success ? RequestResult.CreateSuccess() : RequestResult.CreateError(request.error));
        }
        
        public void DownloadImage(UserInOrganization user, ImageType type, string imageName,
            Action<Texture2D> callback)
        {
            // The log runs before the null check, so a null name is logged before it throws.
            Debug.Log("[ImageSystem] Downloading: " + imageName);
            if (imageName == null) throw new ArgumentNullException(nameof(imageName));

            string folderName = _imageContentPaths[type];
            string filePath = folderName + "/" + imageName;

            // The callback runs immediately when the bytes are already cached, otherwise after the
            // request completes.
            DownloadBytesOf(user, filePath, type, TextureUtility.BytesToTexture, callback);
        }

        public IEnumerator DownloadRoutineParallel(UserInOrganization user, ImageType type,
            MultipleWebRequestUpdate callback = null)
        {
            string folderName = _imageContentPaths[type];

            UnityWebRequest filePathRequest = AzureWebRequest.GetBlobFilePaths(user, folderName);
            yield return filePathRequest.SendWebRequest();
            // The response text is decrypted before the result is checked.
            string encryptedFilePaths = filePathRequest.downloadHandler.text;
            string filePathsString = EncryptionUtility.DecryptString(encryptedFilePaths);

            if (filePathRequest.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Download of file names success: " + filePathsString);
            }
            else
            {
                // If failed: Do not send more requests
                Debug.LogWarning("Failed to find images in blob container " + folderName);
                callback?.Invoke(MultipleRequestStatus.CreateEmpty());
                yield break;
            }

            string blobStorageUrl = user.blob_storage_url;
            string sasToken = user.blob_storage_sas_token;
            string storage = user.storage;
            // The local function reads the three captured values, so it is only valid after they
            // are assigned above. Each listed path "images/a.png" becomes URL/storage/images/a.png
            // with the SAS token appended directly.
            string[] filePaths = GetFilePaths();
            
            string[] GetFilePaths()
            {
                return JArray.Parse(filePathsString).ToObject<string[]>()
                    .Select(filePath => $"{blobStorageUrl}/{storage}/{filePath}{sasToken}")
                    .ToArray();
            }

            MultipleWebRequestOperation operation = WebRequestUtility.GetBytesFromMultipleUrls(filePaths, callback);
            yield return operation;

            // Results are keyed by URL; AddLoadedBytesToCache recovers the file name from it and
            // skips empty results.
            foreach (KeyValuePair<string, byte[]> element in operation.data)
            {
                string url = element.Key;
                byte[] bytes = element.Value;
                AddLoadedBytesToCache(user, url, type, bytes);
            }

            // Called only after every returned entry has been stored.
            operation.SetFinished();
        }

        /// <summary>
        /// Meant to be yielded by a caller; the texture is appended to images, and a null name adds
        /// nothing.
        /// </summary>
        public IEnumerator DownloadRoutine(UserInOrganization user, ImageType type, string imageName,
            List<Texture2D> images)
        {
            if (imageName == null)
            {
                Debug.LogError($"[ImageSystem] Image of type {type} is null");
                yield break;
            }

            string folderName = _imageContentPaths[type];
            string relativeFilePath = folderName + "/" + imageName;

            yield return DownloadBytesOfRoutine(user, relativeFilePath, type, TextureUtility.BytesToTexture, images);
        }

        /// <summary>
        /// When the bytes are cached, the converted value is added without a request. When the user
        /// has no storage, nothing is added and no request is sent. The list may be null.
        /// </summary>
        private IEnumerator DownloadBytesOfRoutine<T>(UserInOrganization user, string filePath, ImageType type,
            Func<byte[], T> converter, List<T> list)
        {
            string imageName = Path.GetFileName(filePath);
            if (_runtimeByteCache.TryGetValue(GetTypedFileName(imageName, type), out ImageCacheData cachedData))
            {
                list?.Add(converter(cachedData.bytes));
                yield break;
            }

            if (string.IsNullOrEmpty(user.storage))
            {
                Debug.LogWarning("[ImageSystem] Failed to download image :: user has no storage");
                yield break;
            }

            UnityWebRequest request = AzureWebRequest.GetBlobFile(user, filePath);

            // The callback receives whatever the download handler holds, even when
            // AddLoadedBytesToCache declined to store it.
            yield return AwaitRequestAddingLoadedBytesToCache(user, request, type, bytes => { list?.Add(converter(bytes)); });
        }

        /// <summary>
        /// Same lookup as DownloadBytesOfRoutine, but it starts its own coroutine. When the user
        /// has no storage, the callback is never invoked.
        /// </summary>
        private void DownloadBytesOf<T>(UserInOrganization user, string filePath, ImageType type, Func<byte[], T> converter,
            Action<T> callback)
        {
            string imageName = Path.GetFileName(filePath);
            
            // Avoid downloading image if it has already been downloaded
            if (_runtimeByteCache.TryGetValue(GetTypedFileName(imageName, type), out ImageCacheData cachedData))
            {
                callback(converter(cachedData.bytes));
                return;
            }

            if (string.IsNullOrEmpty(user.storage))
            {
                Debug.LogWarning("[ImageSystem] Failed to download image :: no user is currently set");
                return;
            }

            UnityWebRequest request = AzureWebRequest.GetBlobFile(user, filePath);
            StartCoroutine(AwaitRequestAddingLoadedBytesToCache(user, request, type,
                bytes => { callback(converter(bytes)); }));
        }

        /// <summary>
        /// TryAdd keeps the first bytes for a typed name, so a repeated download neither overwrites
        /// the map entry nor rewrites the disk file.
        /// </summary>
        private void AddLoadedBytesToCache(UserInOrganization user, string url, ImageType type, byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) {
                Debug.LogWarning("Trying to add empty bytes to cache for url " + url);
                return;
            }

            string fileName = AzureWebRequest.GetFileNameFromAzureUrl(user, url);

            ImageCacheData data = new() { type = type, bytes = bytes };

            // Store types of same file differently to allow same filename download of different types
            string typedFileName = GetTypedFileName(fileName, type);
            if (_runtimeByteCache.TryAdd(typedFileName, data))
            {
                CacheSystem cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();
                string relativeCachePath = Path.Combine(IMAGE_CACHE_FOLDER, typedFileName);
                cacheSystem.StoreBytesToCache(user, bytes, relativeCachePath);
            }
        }

        /// <summary>
        /// Stores the bytes before invoking the callback, so code run from the callback already
        /// sees them in the byte map.
        /// </summary>
        private IEnumerator AwaitRequestAddingLoadedBytesToCache(UserInOrganization user, UnityWebRequest request,
            ImageType type, Action<byte[]> callback)
        {
            yield return request.SendWebRequest();
            byte[] bytes = request.downloadHandler.data;
            AddLoadedBytesToCache(user, request.url, type, bytes);
            callback?.Invoke(bytes);
        }

        /// <summary>
        /// Textures are Unity objects and are destroyed before the map is cleared, since clearing
        /// alone would leave them alive.
        /// </summary>
        private void OnLoggedOut()
        {
            ClearRuntimeCache();
            foreach (Texture2D cachedTexture in _textureCache.Values)
                if (cachedTexture != null) Destroy(cachedTexture);
            _textureCache.Clear();
        }

        private void OnAuthenticationSuccessful(string userName)
        {
            // The user comes from the authentication system's current user rather than from the
            // event argument.
            UserInOrganization user = EchoApp.GetSharedSystem<AuthenticationSystem>().currentUser;
            CacheSystem cacheSystem = EchoApp.GetSharedSystem<CacheSystem>();

            InitializeRuntimeCache(user, cacheSystem);
        }

        /// <summary>
        /// Inserts the type's int value before the extension: "a.b.png" with type 4 gives
        /// "a.b_4.png".
        /// </summary>
        private static string GetTypedFileName(string fileName, ImageType type)
        {
            string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            return $"{nameWithoutExtension}_{(int)type}{extension}";
        }

        /// <summary>
        /// Reverses GetTypedFileName by cutting at the last underscore: "my_photo_4.jpg" has its
        /// last '_' at index 8, giving "my_photo" + ".jpg".
        /// </summary>
        private static string GetUntypedFileName(string typedFileName)
        {
            string extension = Path.GetExtension(typedFileName);
            int lastOccurenceOfUnderscore = typedFileName.LastIndexOf('_');
            return typedFileName[..lastOccurenceOfUnderscore] + extension;
        }
        
        /// <summary>
        /// A struct, so copying it copies the array reference, not the bytes.
        /// </summary>
        private struct ImageCacheData
        {
            public ImageType type;
            public byte[] bytes;
        }
    }
}
