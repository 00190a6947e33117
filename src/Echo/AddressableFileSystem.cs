/*
 * Loads remote Addressables content catalogs and then sizes or downloads the content of the models
 * they list. Each public request starts a coroutine that waits on an Addressables handle, reports
 * the outcome through an optional callback, and then releases the handle. The catalog URL is built
 * from the server's content information, and model identifiers become scene keys by adding a fixed
 * suffix. For size and content requests, the catalog should already be loaded by DownloadCatalog
 * so that the keys can be resolved. Static helpers also choose the storage name for the running
 * app and check loaded locators for a key.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Echo.Shared.Api;
using Echo.Networking;

namespace Echo
{
    /// <summary>
    /// Contains methods for retrieving and downloading Addressable catalogs and their content.
    /// </summary>
    public class AddressableFileSystem : EchoSystem
    {
        #region Variables
        /// <summary>
        /// Addressable key of an organization's custom lobby scene.
        /// </summary>
        private const string ORGANIZATION_LOBBY_CATALOG_KEY = "lobby";

        /// <summary>
        /// Suffix appended to a model identifier to form its model scene key.
        /// </summary>
        private const string MODEL_CATALOG_KEY_SUFFIX = "model";
        #endregion

        #region Publics
        /// <summary>
        /// Downloads addressable content locally and invokes callback for server responses.
        /// </summary>
        /// <param name="contentInfo">Server download information.</param>
        /// <param name="callback">The request result.</param>
        public void DownloadCatalog(AddressableContentInfo contentInfo, Action<RequestResult> callback = null)
        {
            // Returns at once, and the result arrives later through the callback once the
            // coroutine finishes waiting on the catalog handle.
            StartCoroutine(DownloadCatalogRoutine(contentInfo, callback));
        }

        /// <summary>
        /// Retrieves the download size of the catalog content and invokes a callback with the result.
        /// </summary>
        /// <param name="contentInfo">The information used to download the catalog.</param>
        /// <param name="callback">Callback invoked with the download size.</param>
        public void GetCatalogDownloadSize(AddressableContentInfo contentInfo, Action<DataRequestResult<long>> callback = null)
        {
            // get scene key to load scene
            var key = GetFullCatalogModelSceneKeys(contentInfo).FirstOrDefault();
            // FirstOrDefault gives null only when modelIdentifiers is empty, so an empty catalog
            // fails at once and no coroutine is started.
            if (key == null)
            {
                callback?.Invoke(DataRequestResult<long>.CreateError("No model scene keys found in catalog."));
                return;
            }
            // Only the first model's key is sized; for identifiers ["a","b"] the request covers
            // "a_model" alone.
            StartCoroutine(GetCatalogDownloadSizeRoutine(key, callback));
        }

        /// <summary>
        /// Downloads the models in the catalog asynchronously and invokes a callback for progress and result.
        /// </summary>
        /// <param name="contentInfo">The information used to download the catalog.</param>
        /// <param name="callback">Callback invoked with download status.</param>
        public void DownloadCatalogContent(AddressableContentInfo contentInfo, Action<AddressableRequestStatus> callback = null)
        {
            // get scene key to load scene
            var key = GetFullCatalogModelSceneKeys(contentInfo).FirstOrDefault();
            if (key == null)
            {
                callback?.Invoke(AddressableRequestStatus.CreateError("No model scene keys found in catalog."));
                return;
            }
            // As with the size request, only the first model scene key's dependencies are
            // downloaded.
            StartCoroutine(DownloadCatalogContentRoutine(key, callback));
        }

        /// <summary>
        /// Get the catalog storage name for the running application.
        /// </summary>
        /// <returns>The storage name, or null if neither Guide nor Explore is running.</returns>
        public static string GetCatalogStorageNameForApp()
        {
            // Guide is checked first, so if both application flags were true the Guide user's
            // storage name would win.
            if (EchoGuide.IsGuideApplication)
            {
                return EchoGuide.authentication.currentUser.storage;
            }
            if (EchoExplore.IsExploreApplication)
            {
                return EchoExplore.multiplayer.SharedAddressableInfo.catalogStorageName;
            }
            return null;
        }

        /// <summary>
        /// Build the url of the catalog file from the download information.
        /// </summary>
        /// <param name="downloadInfo">Server information on where the catalog is hosted.</param>
        /// <returns>The catalog url.</returns>
        public static string GetCatalogFolderUrl(AddressableContentInfo downloadInfo)
        {
            // The URL takes the form storageUrl/storageName/standalonewindows64/catalog.json, and
            // the platform folder is fixed to standalonewindows64 here.
            var builder = new StringBuilder();
            builder.Append(downloadInfo.catalogStorageUrl + "/");
            builder.Append(downloadInfo.catalogStorageName + "/");
            builder.Append("standalonewindows64/");
            builder.Append("catalog.json");
            // The token is appended directly after the file name, with no separator added here.
            builder.Append(downloadInfo.catalogStorageSasToken);
            return builder.ToString();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Method to download addressable content from backend.
        /// </summary>
        /// <param name="contentInfo">The information where to retrieve content from.</param>
        /// <param name="callback">Callback for download request result.</param>
        private IEnumerator DownloadCatalogRoutine(AddressableContentInfo contentInfo, Action<RequestResult> callback)
        {
            Debug.Log($"[Content] Downloading catalog: {contentInfo.catalogStorageName}");
            // The handle is created without auto-release, so its Status and OperationException can
            // still be read after the yield.
            var catalogHandle = LoadContentCatalog(contentInfo);
            yield return catalogHandle;
            
            if (catalogHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    callback?.Invoke(RequestResult.CreateSuccess());
                }
                else
                {
                    // The callback runs before the release below, while the failed handle's
                    // exception is still available.
                    callback?.Invoke(RequestResult.CreateError(catalogHandle.OperationException.Message));
                }
                // release catalog to reduce memory usage
                Addressables.Release(catalogHandle);
        }

        /// <summary>
        /// Method that retrieves the download size of a model scene.
        /// </summary>
        /// <param name="modelSceneKey">The key of the model scene.</param>
        /// <param name="callback">Callback for request result and request status.</param>
        private IEnumerator GetCatalogDownloadSizeRoutine(string modelSceneKey, Action<DataRequestResult<long>> callback)
        {
            // retrieve the download size
            var contentSizeRetrievalHandle = Addressables.GetDownloadSizeAsync(modelSceneKey);
            // Yielding the handle pauses the coroutine until the size query completes.
            yield return contentSizeRetrievalHandle;

            if (contentSizeRetrievalHandle.Status == AsyncOperationStatus.Succeeded)
            {
                // Result is the number of bytes still to download for the key, so it can be 0 when
                // the content is already cached.
                callback?.Invoke(DataRequestResult<long>.CreateSuccess(contentSizeRetrievalHandle.Result));
            }
            else
            {
                callback?.Invoke(DataRequestResult<long>.CreateError(contentSizeRetrievalHandle.OperationException.Message));
            }
            // release handle to reduce memory usage
            Addressables.Release(contentSizeRetrievalHandle);
        }

        /// <summary>
        /// Method for downloading dependencies of a model scene.
        /// </summary>
        /// <param name="modelSceneKey">The key of the model scene.</param>
        /// <param name="callback">Callback for download request status.</param>
        private IEnumerator DownloadCatalogContentRoutine(string modelSceneKey, Action<AddressableRequestStatus> callback)
        {
            // Passing false disables auto-release, which keeps the handle valid for the status
            // check after the loop; it is released explicitly at the end.
            var downloadHandle = Addressables.DownloadDependenciesAsync(modelSceneKey, false);
            // Progress is reported once per frame while the download runs, and a handle that is
            // already done skips the loop, so no progress callback fires.
            while (!downloadHandle.IsDone)
            {
                var percent = downloadHandle.GetDownloadStatus().Percent;
                callback?.Invoke(AddressableRequestStatus.CreateProgress(percent));
                yield return null;
            }
            
            // The final success or error callback always comes after the last progress report, so
            // a listener can treat it as the end of the request.
            if (downloadHandle.Status == AsyncOperationStatus.Succeeded)
            {
                callback?.Invoke(AddressableRequestStatus.CreateSuccess());
            }
            else
            {
                callback?.Invoke(AddressableRequestStatus.CreateError(downloadHandle.OperationException.Message));
            }
            // release handle to reduce memory usage
            Addressables.Release(downloadHandle);
        }

        /// <summary>
        /// Load the content catalog described by the content information.
        /// </summary>
        /// <param name="contentInfo">Server information on where the catalog is hosted.</param>
        /// <returns>The catalog load handle.</returns>
        private static AsyncOperationHandle<IResourceLocator> LoadContentCatalog(AddressableContentInfo contentInfo)
        {
            // Passing false keeps the handle alive until the caller releases it, which
            // DownloadCatalogRoutine does after invoking its callback.
            return Addressables.LoadContentCatalogAsync(GetCatalogFolderUrl(contentInfo), false);
        }

        /// <summary>
        /// Check if the loaded catalogs contain an organization lobby.
        /// </summary>
        /// <returns>True if the lobby key exists.</returns>
        private static bool CheckIfOrganizationUsesLobbyContent()
        {
            // This is true only if some locator loaded so far contains the "lobby" key, so the
            // answer depends on which catalogs have already been loaded.
            return CheckIfAddressableKeyExists(ORGANIZATION_LOBBY_CATALOG_KEY);
        }

        /// <summary>
        /// Check if any resource locator contains the key.
        /// </summary>
        /// <param name="key">The addressable key.</param>
        /// <returns>True if the key exists.</returns>
        private static bool CheckIfAddressableKeyExists(string key)
        {
            // Every registered locator is scanned linearly, and the method returns at the first
            // match; with no locators or no match it returns false.
            foreach (IResourceLocator locator in Addressables.ResourceLocators)
            {
                foreach (object locatorKey in locator.Keys)
                {
                    // Keys are compared by their ToString text, so non-string keys match when
                    // their text equals the key.
                    if (locatorKey.ToString() == key)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Get the model scene keys of all models in the catalog.
        /// </summary>
        /// <param name="downloadInfo">The catalog information containing the model identifiers.</param>
        /// <returns>The model scene keys.</returns>
        private static string[] GetFullCatalogModelSceneKeys(AddressableContentInfo downloadInfo)
        {
            string[] identifiers = downloadInfo.modelIdentifiers;
            // An empty identifier list gives an empty key array, which the public callers turn
            // into a "No model scene keys" error.
            if (identifiers.Length == 0)
            {
                return Array.Empty<string>();
            }
            // Each identifier becomes identifier + "_model", so "bridge" maps to "bridge_model",
            // and input order is kept so that FirstOrDefault picks the first listed model.
            return identifiers.Select(identifier => identifier + "_" + MODEL_CATALOG_KEY_SUFFIX).ToArray();
        }
        #endregion
    }
}
