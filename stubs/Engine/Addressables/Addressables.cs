// Stand-in for UnityEngine.AddressableAssets.Addressables: catalogs and bundles downloaded with UnityWebRequest into a bundle cache, scenes loaded as empty named scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly List<ContentCatalog> _catalogs = new List<ContentCatalog>();

        static Addressables()
        {
            Engine.Resetting += () => _catalogs.Clear();
        }

        public static Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }
        public static Action<UnityWebRequest> WebRequestOverride { get; set; }
        public static IEnumerable<IResourceLocator> ResourceLocators => _catalogs;

        /// <summary>Cached catalogs and bundles live here: catalog_{id hash}.json and AssetBundles/{bundle}/{hash}.</summary>
        private static string CacheFolder => Path.Combine(Application.persistentDataPath, "com.unity.addressables");

        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath, bool autoReleaseHandle = true)
        {
            var operation = new Operation<IResourceLocator> { autoRelease = autoReleaseHandle };
            var handle = new AsyncOperationHandle<IResourceLocator>(operation);
            operation.Run(LoadCatalog(catalogPath, operation));
            return handle;
        }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            var operation = new Operation<long>();
            var handle = new AsyncOperationHandle<long>(operation);
            if (TryLocate(key, operation, out List<BundleLocation> bundles))
            {
                operation.Succeed(bundles.Where(b => !IsCached(b)).Sum(b => b.Size));
            }

            return handle;
        }

        /// <summary>
        /// The library's MergeMode also has None, UseFirst and Intersection; this stub defines only
        /// Union, and the list overload of DownloadDependenciesAsync ignores the mode it is given,
        /// so the bundles of every key are always joined.
        /// </summary>
        public enum MergeMode
        {
            Union
        }

        /// <summary>The bundles every key needs (Union), downloaded as one operation.</summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(IEnumerable keys, MergeMode mode, bool autoReleaseHandle = false) => DownloadDependenciesAsync((object)keys, autoReleaseHandle);

        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            var operation = new Operation<object> { autoRelease = autoReleaseHandle };
            var handle = new AsyncOperationHandle(operation);
            operation.Run(DownloadDependencies(key, operation));
            return handle;
        }

        /// <summary>
        /// activateOnLoad and priority are ignored here, so the scene always ends loaded without a
        /// later activation step; in Unity's Addressables, activateOnLoad false holds the loaded
        /// scene until its activation is requested.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            var operation = new Operation<SceneInstance>();
            var handle = new AsyncOperationHandle<SceneInstance>(operation);
            operation.Run(LoadScene(key, loadMode, operation));
            return handle;
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, bool autoReleaseHandle = true)
        {
            var operation = new Operation<SceneInstance> { autoRelease = autoReleaseHandle };
            var handle = new AsyncOperationHandle<SceneInstance>(operation);
            operation.Run(UnloadScene(scene, operation));
            return handle;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Addressables.Release was called on an invalid operation handle");
                return;
            }

            handle.Operation.Release();
        }

        private static IEnumerator LoadCatalog(string catalogPath, Operation<IResourceLocator> operation)
        {
            var location = new BundleLocation(catalogPath, catalogPath, 0, null, typeof(IResourceLocator));
            string url = Transform(location);
            string locatorId = catalogPath.Split('?')[0];
            string cachePath = Path.Combine(CacheFolder, "catalog_" + Hash(locatorId) + ".json");
            using UnityWebRequest request = UnityWebRequest.Get(url);
            WebRequestOverride?.Invoke(request);
            request.SendWebRequest();
            while (!request.isDone)
            {
                yield return null;
            }

            ContentCatalog catalog;
            if (request.result == UnityWebRequest.Result.Success)
            {
                catalog = new ContentCatalog(locatorId, request.downloadHandler.text);
                Directory.CreateDirectory(CacheFolder);
                File.WriteAllText(cachePath, request.downloadHandler.text);
            }
            else if (File.Exists(cachePath))
            {
                // Offline, a catalog downloaded before is loaded from the cache.
                catalog = new ContentCatalog(locatorId, File.ReadAllText(cachePath));
            }
            else
            {
                operation.Fail($"Unable to load content catalog from {request.url}: {request.error}");
                yield break;
            }

            _catalogs.RemoveAll(c => c.LocatorId == locatorId);
            _catalogs.Add(catalog);
            operation.Succeed(catalog);
        }

        private static IEnumerator DownloadDependencies(object key, Operation<object> operation)
        {
            if (!TryLocate(key, operation, out List<BundleLocation> bundles))
            {
                yield break;
            }

            IEnumerator download = DownloadBundles(bundles, operation);
            while (download.MoveNext())
            {
                yield return null;
            }

            if (!operation.IsDone)
            {
                // The finished download shows its full status for a frame before the operation completes.
                yield return null;
                operation.Succeed(null);
            }
        }

        private static IEnumerator LoadScene(object key, LoadSceneMode loadMode, Operation<SceneInstance> operation)
        {
            if (!TryLocate(key, operation, out List<BundleLocation> bundles))
            {
                yield break;
            }

            // A scene needs its bundles: those not yet in the cache are downloaded first, as Addressables does.
            IEnumerator download = DownloadBundles(bundles, operation);
            while (download.MoveNext())
            {
                operation.percent = 0.9f * operation.GetDownloadStatus().Percent;
                yield return null;
            }

            if (operation.IsDone)
            {
                yield break;
            }

            operation.percent = 0.9f;
            yield return null;
            operation.Succeed(new SceneInstance(SceneManager.FinishLoad(key.ToString(), loadMode)));
        }

        private static IEnumerator UnloadScene(SceneInstance scene, Operation<SceneInstance> operation)
        {
            if (!scene.Scene.isLoaded)
            {
                operation.Fail("UnloadSceneAsync: the scene instance is not a loaded scene");
                yield break;
            }

            yield return null;
            SceneManager.Unload(scene.Scene);
            operation.Succeed(scene);
        }

        /// <summary>Downloads the bundles not in the cache, one after the other, keeping the operation's download status.</summary>
        private static IEnumerator DownloadBundles(List<BundleLocation> bundles, OperationBase operation)
        {
            List<BundleLocation> missing = bundles.Where(b => !IsCached(b)).ToList();
            operation.totalBytes = missing.Sum(b => b.Size);
            long finished = 0;
            foreach (BundleLocation bundle in missing)
            {
                using UnityWebRequest request = UnityWebRequest.Get(Transform(bundle));
                WebRequestOverride?.Invoke(request);
                request.SendWebRequest();
                while (!request.isDone)
                {
                    operation.downloadedBytes = finished + Math.Min(request.receivedBytes, bundle.Size);
                    operation.percent = operation.GetDownloadStatus().Percent;
                    yield return null;
                }

                if (request.result != UnityWebRequest.Result.Success)
                {
                    operation.Fail($"RemoteProviderException : Unable to load asset bundle from : {request.url}\nUnityWebRequest result : {request.result} : {request.error}\nResponseCode : {request.responseCode}");
                    yield break;
                }

                string path = CachePath(bundle);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, request.downloadHandler.data);
                finished += bundle.Size;
                operation.downloadedBytes = finished;
            }
        }

        /// <summary>The bundles a key (or each key of a list) needs, from the loaded catalogs; false and a failed operation for an unknown key.</summary>
        private static bool TryLocate(object key, OperationBase operation, out List<BundleLocation> bundles)
        {
            var located = new List<BundleLocation>();
            bundles = located;
            IEnumerable<object> keys = key is IEnumerable enumerable && !(key is string) ? enumerable.Cast<object>() : new[] { key };
            foreach (object each in keys)
            {
                BundleLocation[] found = null;
                if (each == null || !_catalogs.Any(c => c.TryLocate(each.ToString(), out found)))
                {
                    operation.Fail($"InvalidKeyException : No Location found for Key={each}");
                    return false;
                }

                located.AddRange(found.Where(f => located.All(b => b.PrimaryKey != f.PrimaryKey)));
            }

            return true;
        }

        private static string Transform(IResourceLocation location) => InternalIdTransformFunc?.Invoke(location) ?? location.InternalId;

        private static string CachePath(BundleLocation bundle) => Path.Combine(CacheFolder, "AssetBundles", bundle.PrimaryKey, bundle.Hash);

        private static bool IsCached(BundleLocation bundle) => File.Exists(CachePath(bundle));

        private static string Hash(string text) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
