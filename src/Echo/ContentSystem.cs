/*
 * Loads the content a guide session needs and keeps the Addressables bundle cache in step with it.
 * An online load reads the model, scenario and interactable lists from file cache and then
 * downloads fresh lists and media. If the organization has no resource location cache, it also
 * loads the remote catalog and sizes the model scene bundles to decide whether an update is
 * needed. An offline load reads the file caches and only loads the catalog. The private
 * _contentCheckResult is shared by these coroutines: each route resets it, cache callbacks and
 * catalog routines lower it, and the route reads it at the end to choose which event to raise.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using Echo.Networking;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Echo {

    public class ContentSystem : EchoSystem
    {
        /// <summary>
        /// Matched against the string form of every key in the loaded resource locators to tell
        /// whether lobby content is present.
        /// </summary>
        public const string ORGANIZATION_LOBBY_CATALOG_KEY = "lobby";
        /// <summary>
        /// Appended after an underscore to a model identifier, so identifier abc gives the key
        /// abc_model.
        /// </summary>
        private const string MODEL_CATALOG_KEY_SUFFIX = "model";
        /// <summary>
        /// Built the same way as the model key, so identifier abc gives abc_interactables.
        /// </summary>
        private const string INTERACTABLES_CATALOG_KEY_SUFFIX = "interactables";

        /// <summary>
        /// Set from the dependency download's percent on every frame while bundles download, and
        /// reset to 0 only after a successful download; a failed download leaves the last value in
        /// place.
        /// </summary>
        public float modelSceneDownloadPercentage { get; private set; }
        public float interactableSceneDownloadLoadPercentage { get; private set; }

        /// <summary>
        /// Bytes still to download for the model scenes, from the last size check; reset to 0 at
        /// the start of each check and left at 0 when nothing needs downloading.
        /// </summary>
        public long LatestContentDownloadSize { get; private set; }

        /// <summary>
        /// Each route resets this to SUCCESSFULL; cache callbacks, the size check and the bundle
        /// download can replace it, and the route reads it once its steps finish.
        /// </summary>
        private ContentCheckResult _contentCheckResult;
        
        /// <summary>
        /// mandatory is true when a list cache failed to load, and false when the lists loaded but
        /// bundle content is out of date.
        /// </summary>
        public delegate void ContentUpdateNeededEvent(long downloadSize, bool mandatory);
        public event ContentUpdateNeededEvent UpdateNeeded;

        /// <summary>
        /// Raised only by the offline route, when at least one list cache failed to load.
        /// </summary>
        public event Action MissingCache;
        /// <summary>
        /// Raised by the offline route when no cache was missing, and by the cache update when the
        /// bundle download did not fail.
        /// </summary>
        public event Action CheckSuccessful;
        public event Action UpdateFailed;

        public void LoadContentForGuide(bool useCachedContent) 
        {
            var connectionSystem = EchoApp.GetSharedSystem<ConnectionSystem>();
            // No connection forces the offline route even when fresh content was requested.
            if (!connectionSystem.HasConnection || useCachedContent) {
                StartCoroutine(LoadOfflineContentForGuide());
                return;
            }
            StartCoroutine(LoadOnlineContentRoutineForGuide());
        }

        public ContentLoadOperation DownloadContentForCreate(UserInOrganization user)
        {
            // Bundles the organisation data and media downloads for one user into a single
            // operation; nothing here starts them.
            var contentLoadOperation = new ContentLoadOperation();
            contentLoadOperation.AddOperation(new CreateOrganisationDataDownloadOperation(user));
            contentLoadOperation.AddOperation(new CreateMediaDownloadOperation(user));

            return contentLoadOperation;
        }

        #region Guide Content Load

        private IEnumerator LoadOnlineContentRoutineForGuide() {
            // Reset first so a result from an earlier run cannot carry over; the cache callbacks
            // below can only lower it to MISSING_CACHE.
            _contentCheckResult = ContentCheckResult.SUCCESSFULL;
            
            var models = EchoGuide.models;
            var scenario = EchoGuide.scenarios;
            var interactables = EchoGuide.interactables;
            var user = EchoGuide.authentication.currentUser;
            var images = EchoGuide.images;
            var videos = EchoGuide.videos;
            
            // Cache reads come before downloads, so a failed read marks the cache missing even if
            // the downloads that follow succeed.
            models.LoadModelListFromFileCache(user, OnCacheLoaded);
            scenario.LoadScenariosFromFileCache(user, OnCacheLoaded);
            interactables.LoadInteractableListFromFileCache(user, OnCacheLoaded);
            
            // Each list, image kind and video download finishes before the next one starts.
            yield return models.DownloadRoutine(user);
            yield return scenario.DownloadScenariosRoutine(user, true);
            yield return interactables.DownloadRoutine(user);
            
            yield return images.DownloadRoutineParallel(user, ImageType.UserUploadedImage);
            yield return images.DownloadRoutineParallel(user, ImageType.InteractableImage);
            yield return images.DownloadRoutineParallel(user, ImageType.ModelImage);
            
            yield return videos.DownloadRoutineParallel(user, VideoType.UserUploadedVideo);
            
            var catalogName = GetCatalogStorageNameForApp();

            // The loaded model identifiers decide which model scene bundles get sized and
            // downloaded.
            var downloadInfo = new AddressableContentInfo
            {
                catalogStorageName = catalogName,
                catalogStorageUrl = user.blob_storage_url,
                catalogStorageSasToken = user.blob_storage_sas_token,
                modelIdentifiers = models.GetLoadedModelIdentifiers()
            };

            // The size check runs only when the organization has no resource location cache; with
            // a cache, the result stays as the file reads left it, so successful reads lead
            // straight to the cache update.
            if (!AddressableUtility.HasResourceLocationCache(user.organization))
            {
                yield return DetermineContentDownloadSize(downloadInfo);
            }

            // For example, all lists read and 5000 bytes missing gives NEEDS_UPDATE and
            // UpdateNeeded(5000, false); a failed list read with the same size stays MISSING_CACHE
            // and gives UpdateNeeded(5000, true); all read with size 0 stays SUCCESSFULL and
            // updates the cache at once.
            switch (_contentCheckResult)
            {
                case ContentCheckResult.SUCCESSFULL:
                    yield return UpdateCacheRoutine(user, downloadInfo);
                    break;
                case ContentCheckResult.MISSING_CACHE:
                    UpdateNeeded?.Invoke(LatestContentDownloadSize, true);
                    break;
                case ContentCheckResult.NEEDS_UPDATE:
                    UpdateNeeded?.Invoke(LatestContentDownloadSize, false);
                    break;
                case ContentCheckResult.FAILED_UPDATE:
                    UpdateFailed?.Invoke();
                    break;
            }
        }

        private IEnumerator LoadOfflineContentForGuide() {
            // Same reset as the online route; here the file cache reads are the only steps that
            // can change the result.
            _contentCheckResult = ContentCheckResult.SUCCESSFULL;

            var user = EchoGuide.authentication.currentUser;
            var modelSystem = EchoGuide.models;
            var scenarioSystem = EchoGuide.scenarios;
            var interactableSystem = EchoGuide.interactables;
            
            modelSystem.LoadModelListFromFileCache(user, OnCacheLoaded);
            scenarioSystem.LoadScenariosFromFileCache(user, OnCacheLoaded);
            interactableSystem.LoadInteractableListFromFileCache(user, OnCacheLoaded);

            var catalogName = GetCatalogStorageNameForApp();

            var downloadInfo = new AddressableContentInfo
            {
                catalogStorageName = catalogName,
                catalogStorageUrl = user.blob_storage_url,
                catalogStorageSasToken = user.blob_storage_sas_token,
                modelIdentifiers = modelSystem.GetLoadedModelIdentifiers()
            };

            // The catalog is loaded only to register its locations; its result is not inspected
            // and no bundles are downloaded.
            if (!AddressableUtility.HasResourceLocationCache(user.organization))
            {
                var catalogHandle = LoadContentCatalog(downloadInfo);
                yield return catalogHandle;
                // Released after the yield, once the load has completed.
                Addressables.Release(catalogHandle);
            }
            else
            {
                // Yields one frame so that either branch raises its event at least one frame after
                // the route starts.
                yield return null;
            }

            if (_contentCheckResult == ContentCheckResult.MISSING_CACHE)
            {
                MissingCache?.Invoke();
            }
            else
            {
                CheckSuccessful?.Invoke();
            }
        }

        private void OnCacheLoaded<T>(DataRequestResult<T> result)
        {
            // Only lowers the result; a successful read leaves it as it is, so one failure among
            // the three lists is enough to mark the cache missing.
            if (!result.success)
            {
                _contentCheckResult = ContentCheckResult.MISSING_CACHE;
            }
        }
        #endregion
        
        public void UpdateCache()
        {
            // Rebuilds the download info from the current user and loaded models, then runs the
            // same update the online route runs when its check succeeds.
            var user = EchoGuide.authentication.currentUser;
            var catalogName = GetCatalogStorageNameForApp();

            var downloadInfo = new AddressableContentInfo
            {
                catalogStorageName = catalogName,
                catalogStorageUrl = user.blob_storage_url,
                catalogStorageSasToken = user.blob_storage_sas_token,
                modelIdentifiers = EchoGuide.models.GetLoadedModelIdentifiers()
            };

            StartCoroutine(UpdateCacheRoutine(user, downloadInfo));
        }

        #region Addressable Downloads

        private IEnumerator UpdateCacheRoutine(UserInOrganization user, AddressableContentInfo downloadInfo)
        {
            var modelSystem = EchoApp.GetSharedSystem<ModelSystem>();
            var scenarioSystem = EchoApp.GetSharedSystem<ScenarioSystem>();
            var interactableSystem = EchoApp.GetSharedSystem<InteractableSystem>();

            // Saves the downloaded list JSON before any bundles are fetched.
            modelSystem.LoadAndSaveModelListFromDownloadedJson(user);
            scenarioSystem.LoadAndSaveScenariosFromDownloadedJson(user);
            interactableSystem.LoadAndSaveInteractableDataFromDownloadedJson(user);

            // Reset after the lists are saved, so the only way to reach UpdateFailed below is a
            // failure in the bundle download.
            _contentCheckResult = ContentCheckResult.SUCCESSFULL;

            yield return DownloadAddressableBundleContent(downloadInfo);

            if (_contentCheckResult == ContentCheckResult.FAILED_UPDATE)
            {
                UpdateFailed?.Invoke();
            }
            else
            {
                CheckSuccessful?.Invoke();
            }
        }
        
        public Coroutine DetermineContentDownloadSize(AddressableContentInfo downloadInfo)
        {
            // Returns the started coroutine so a caller can yield on it and then read
            // _contentCheckResult and LatestContentDownloadSize.
            return StartCoroutine(DetermineContentDownloadSizeRoutine(downloadInfo));
        }

        public Coroutine DownloadAddressableBundleContent(AddressableContentInfo downloadInfo)
        {
            return StartCoroutine(DownloadAddressableBundleContentRoutine(downloadInfo));
        }

        private IEnumerator DetermineContentDownloadSizeRoutine(AddressableContentInfo downloadInfo)
        {
            // Cleared first so a failed check reports 0 rather than an earlier size.
            LatestContentDownloadSize = 0;
            
            var catalogHandle = LoadContentCatalog(downloadInfo);
            
            while (!catalogHandle.IsDone)
            {
                yield return null;
            }
            
            // The status is read once the load is done, then the handle is released.
            var status = catalogHandle.Status;
            Addressables.Release(catalogHandle);

            if (status == AsyncOperationStatus.Failed)
            {
                // A failed catalog load ends the check before any sizing, leaving the size at 0.
                _contentCheckResult = ContentCheckResult.FAILED_UPDATE;
                yield break;
            }

            yield return null;
            
            var sceneDownloadKeys = GetFullCatalogModelSceneKeys(downloadInfo);
            
            // Every model's key is sized. An empty identifier list gives null here and counts as a
            // failed update.
            var key = sceneDownloadKeys.FirstOrDefault();
            if (key == null)
            {
                _contentCheckResult = ContentCheckResult.FAILED_UPDATE;
                yield break;
            }
            
            // All keys are sized in one call; a positive result means some of their bundles are
            // not yet cached.
            var contentSizeRetrievalHandle = Addressables.GetDownloadSizeAsync(sceneDownloadKeys);
            
            while (!contentSizeRetrievalHandle.IsDone)
            {
                yield return null;
            }
            
            status = contentSizeRetrievalHandle.Status;

            if (status == AsyncOperationStatus.Failed)
            {
                _contentCheckResult = ContentCheckResult.FAILED_UPDATE;
                yield break;
            }

            var size = contentSizeRetrievalHandle.Result;
            // A size of 0 leaves both the result and LatestContentDownloadSize unchanged, so the
            // route goes on to update the cache.
            if (size > 0)
            {
                // A missing list cache keeps the update mandatory.
                if (_contentCheckResult != ContentCheckResult.MISSING_CACHE) _contentCheckResult = ContentCheckResult.NEEDS_UPDATE;
                LatestContentDownloadSize = size;
            }
        }
        
        private IEnumerator DownloadAddressableBundleContentRoutine(AddressableContentInfo downloadInfo)
        {
            // The override stays installed for the catalog and bundle requests and is cleared only
            // at the end of a successful run.
            Addressables.WebRequestOverride = AddressableUtility.WebRequestOverrideFunc;

            var catalogHandle = LoadContentCatalog(downloadInfo);
            
            while (!catalogHandle.IsDone)
            {
                yield return null;
            }
            
            var status = catalogHandle.Status;
            Addressables.Release(catalogHandle);

            if (status == AsyncOperationStatus.Failed)
            {
                // A failed catalog load stops here, before any bundle download is attempted.
                _contentCheckResult = ContentCheckResult.FAILED_UPDATE;
                yield break;
            }
            
            yield return null;
            
            var sceneDownloadKeys = GetFullCatalogModelSceneKeys(downloadInfo);
            
            // Every model's dependencies are downloaded. The handle is released once its status
            // is read.
            var contentDownloadHandle = Addressables.DownloadDependenciesAsync(sceneDownloadKeys, Addressables.MergeMode.Union, false);
            
            while (!contentDownloadHandle.IsDone)
            {
                // Sampled once per frame, so the reported percent can lag the real download by up
                // to a frame.
                modelSceneDownloadPercentage = contentDownloadHandle.GetDownloadStatus().Percent;
                yield return null;
            }
            
            status = contentDownloadHandle.Status;
            Addressables.Release(contentDownloadHandle);

            if (status == AsyncOperationStatus.Failed)
            {
                _contentCheckResult = ContentCheckResult.FAILED_UPDATE;
                yield break;
            }

            // Both percentages return to 0 for the next download.
            modelSceneDownloadPercentage = 0;
            interactableSceneDownloadLoadPercentage = 0;
            Addressables.WebRequestOverride = null;
        }

        /// <summary>
        /// Routines compare these values by equality only; NEEDS_UPDATE can never replace
        /// MISSING_CACHE, but FAILED_UPDATE can replace any of them.
        /// </summary>
        private enum ContentCheckResult
        {
            SUCCESSFULL,
            MISSING_CACHE,
            NEEDS_UPDATE,
            FAILED_UPDATE
        }
        

        #endregion

        /// <summary>
        /// The second argument keeps the catalog handle until the caller releases it, so its status
        /// can be read once the load completes.
        /// </summary>
        private static AsyncOperationHandle<IResourceLocator> LoadContentCatalog(AddressableContentInfo downloadInfo)
        {
            var catalogUrl = GetCatalogFolderUrl(downloadInfo);

            Debug.Log($"[Content] Downloading catalog: {downloadInfo.catalogStorageName}");
            return Addressables.LoadContentCatalogAsync(catalogUrl, false);
        }

        #region Catalog Key Suffix

        /// <summary>
        /// Scans only the locators registered so far, so it answers true only after a catalog
        /// holding the lobby key has been loaded.
        /// </summary>
        public static bool CheckIfOrganizationUsesLobby()
        {
            return CheckIfAddressableKeyExists(ORGANIZATION_LOBBY_CATALOG_KEY);
        }
        
        private static bool CheckIfAddressableKeyExists(string key)
        {
            // Every key of every locator is compared by its string form; the first match returns
            // true.
            foreach (var locator in Addressables.ResourceLocators)
            {
                foreach (var localKey in locator.Keys)
                {
                    if (localKey.ToString() == key)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Catalog Url
        /// <summary>
        /// With url U, name N and token T the result is U/N/standalonewindows64/catalog.jsonT, with
        /// the token appended directly after the file name.
        /// </summary>
        public static string GetCatalogFolderUrl(AddressableContentInfo downloadInfo)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(downloadInfo.catalogStorageUrl + "/");
            stringBuilder.Append(downloadInfo.catalogStorageName + "/");
            stringBuilder.Append("standalonewindows64/");
            stringBuilder.Append("catalog.json");
            stringBuilder.Append(downloadInfo.catalogStorageSasToken);
            return stringBuilder.ToString();
        }
        #endregion

        #region Catalog Key

        public static string GetFullCatalogModelSceneKey(ScenarioLoadInfo loadInfo)
        {
            // Gives the same key as the array version below for a single model.
            return loadInfo.modelIdentifier + "_" + MODEL_CATALOG_KEY_SUFFIX;
        }
        public static string GetFullCatalogInteractableSceneKey(ScenarioLoadInfo loadInfo)
        {
            return loadInfo.modelIdentifier + "_" + INTERACTABLES_CATALOG_KEY_SUFFIX;
        }

        public static string[] GetFullCatalogModelSceneKeys(AddressableContentInfo downloadInfo)
        {
            return GetFullCatalogModelSceneKeys(downloadInfo.modelIdentifiers);
        }

        public static string[] GetFullCatalogInteractableSceneKeys(AddressableContentInfo downloadInfo)
        {
            return GetFullCatalogInteractableSceneKeys(downloadInfo.modelIdentifiers);
        }
        public static string[] GetFullCatalogInteractableSceneKeys(string[] modelIdentifiers)
        {
            // An empty identifier array gives an empty key array here as well.
            return modelIdentifiers.Select(identifier => identifier + "_" + INTERACTABLES_CATALOG_KEY_SUFFIX).ToArray();
        }

        public static string[] GetFullCatalogModelSceneKeys(string[] modelIdentifiers)
        {
            // The empty array makes FirstOrDefault return null in the size check, which then
            // records a failed update.
            if (modelIdentifiers.Length == 0)
            {
                return Array.Empty<string>();
            }
            
            return modelIdentifiers.Select(identifier => identifier + "_" + MODEL_CATALOG_KEY_SUFFIX).ToArray();
        }
        #endregion
        
        private static string GetCatalogStorageNameForApp()
        {
            // The guide app takes the storage name from the signed-in user, and the explore app
            // takes it from the shared multiplayer info; any other app gets null.
            if (EchoGuide.IsGuideApplication)
            {
                return Echo.EchoGuide.authentication.currentUser.storage;
            }
            
            if (EchoExplore.IsExploreApplication)
            {
                return Echo.EchoExplore.multiplayer.SharedAddressableInfo.catalogStorageName;
            }

            return null;
        }
    }
}
