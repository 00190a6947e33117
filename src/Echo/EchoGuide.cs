using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Echo
{
    /// <summary>
    /// Main script for Echo Guide application.
    /// </summary>
    public class EchoGuide : EchoApp
    {
        #region Publics
        /// <summary>
        /// The name of the program.
        /// </summary>
        public const string PRODUCT_NAME = "Echo Guide";

		/// <summary>
		/// System responsible for connection to internet.
		/// </summary>
		public static ConnectionSystem connection;

        /// <summary>
        /// System responsible for authentication services.
        /// </summary>
        public static AuthenticationSystem authentication;

        /// <summary>
        /// System responsible for checking if a Guide license is valid.
        /// </summary>
        public static LicenseSystem licensing;

        /// <summary>
        /// System responsible for downloading and reading custom organization content.
        /// </summary>
        public static ContentSystem content;

        /// <summary>
        /// Caching system for storing lobby and scenario assets.
        /// </summary>
        public static CacheSystem caching;

        /// <summary>
        /// System responsible for models.
        /// </summary>
        public static ModelSystem models;

        /// <summary>
        /// System responsible for scenarios.
        /// </summary>
        public static ScenarioSystem scenarios;

        /// <summary>
        /// System responsible for interactables.
        /// </summary>
        public static InteractableSystem interactables;

        /// <summary>
        /// System responsible for images.
        /// </summary>
        public static ImageFileSystem images;

        /// <summary>
        /// System responsible for videos.
        /// </summary>
        public static VideoFileSystem videos;

        /// <summary>
        /// System responsible for multiplayer functions.
        /// </summary>
        public static GuideMultiplayerSystem multiplayer;

        /// <summary>
        /// System responsible for spectating a user.
        /// </summary>
        public static SpectatorSystem spectating;

        /// <summary>
        /// System responsible to preview a scenario.
        /// </summary>
        public static ScenarioPlayer scenarioPlaying;

        /// <summary>
        /// System responsible for syncing scenario for multiple participants.
        /// </summary>
        public static ScenarioNetworkPlayer scenarioNetwork;

        /// <summary>
        /// System responsible for managing simple color presets.
        /// </summary>
        public static ColorPresetSystem colorPresets;

        /// <summary>
        /// System responsible for logging.
        /// </summary>
        public static LogSystem logging;

        /// <summary>
        /// System responsible for voice chat when using multiplayer in scenarios.
        /// </summary>
        public static VoiceChatSystem voice;

        /// <summary>
        /// System responsible for storing and deleting app files locally from addressables.
        /// </summary>
        public static AddressableFileSystem addressables;
		
        public static ScreenSystem screen;
		
		#endregion

		#region External Calls
		
        /// <summary>
        /// Callback for when the app is loading a scenario by the participant.
        /// </summary>
        public static event Action LoadingScenario;

        /// <summary>
        /// Called when scenario is being prepared to be played.
        /// </summary>
        public static event Action<ScenarioData> PreparingScenario;

        /// <summary>
        /// Callback that occurs when the app is about to return to the lobby from a scenario.
        /// </summary>
        public static event Action ReturningToLobby;

        /// <summary>
        /// Callback for when the app has returned to the lobby.
        /// </summary>
        public static event Action ReturnedToLobby;

        /// <summary>
        /// Callback for when scenario scene has loaded.
        /// </summary>
        public static event Action LoadedScenarioScenes;

        /// <summary>
        /// True if scenario scenes are loaded in memory.
        /// </summary>
        public static bool HasLoadedScenarioScenes { get; private set; }

        /// <summary>
        /// True if lobby scene is loaded in memory.
        /// </summary>
        public static bool HasLoadedLobbyScene { get; private set; }
        
        /// <summary>
        /// True if the prepared organization has a custom lobby scene loaded.
        /// </summary>
        public static bool UsesOrganizationLobbyScene { get; private set; }
        
		#endregion

		#region MonoBehaviour
		
        protected override void Awake()
        {
            base.Awake();
            // A duplicate destroys itself in base.Awake and must not take over the static systems.
            if (Instance != this) return;
            // Each system is taken from this same GameObject. A missing component leaves its
            // static field null.
            connection = GetComponent<ConnectionSystem>();
            authentication = GetComponent<AuthenticationSystem>();
            // Logging out ends the session the user hosts.
            authentication.LoggedOut += EndSession;
            licensing = GetComponent<LicenseSystem>();
            scenarios = GetComponent<ScenarioSystem>();
            logging = GetComponent<LogSystem>();
            caching = GetComponent<CacheSystem>();
            models = GetComponent<ModelSystem>();
            interactables = GetComponent<InteractableSystem>();
            colorPresets = GetComponent<ColorPresetSystem>();
            multiplayer = GetComponent<GuideMultiplayerSystem>();
            addressables = GetComponent<AddressableFileSystem>();
            screen = GetComponent<ScreenSystem>();

            // These are searched in children. spectating and scenarioPlaying must exist, because
            // events are subscribed on them at once.
            spectating = GetComponentInChildren<SpectatorSystem>();
            spectating.FocusedClientChanged += OnFocusedClientChanged;
            images = GetComponentInChildren<ImageFileSystem>();
            videos = GetComponentInChildren<VideoFileSystem>();
            scenarioPlaying = GetComponentInChildren<ScenarioPlayer>();
            scenarioPlaying.ScenarioStateChanged += OnScenarioStateChanged;
            voice = GetComponentInChildren<VoiceChatSystem>();
            scenarioNetwork = GetComponentInChildren<ScenarioNetworkPlayer>();

            content = GetComponent<ContentSystem>();
            // UsesOrganizationLobbyScene is set only by this handler, so the content check must
            // succeed before LoadLobbyScene to pick the organisation lobby.
            content.CheckSuccessful += OnContentCheckSuccess;
            // The player list is recreated only by the surviving instance.
            players = new PlayerProxyList();
            // This static flag is never reset here, and GetCatalogStorageNameForApp and
            // authentication rely on it.
            IsGuideApplication = true;
        }

        private void Start()
        {
            Debug.unityLogger.filterLogType = LogType.Exception;
            Debug.Log($"[Guide] Starting");
        }
        #endregion

        #region External
        /// <summary>
        /// Only the image and video runtime caches are cleared. Files on disk are untouched.
        /// </summary>
        public static void ClearRuntimeCache()
        {
            images.ClearRuntimeCache();
            videos.ClearRuntimeCache();
        }

        public static void MoveGameObjectToScene(GameObject gameObject)
        {
            // The SCENE_NAME scene must be loaded, or the target scene is invalid and the move
            // fails.
            Scene targetScene = SceneManager.GetSceneByName(SCENE_NAME);
            SceneManager.MoveGameObjectToScene(gameObject, targetScene);
        }

        /// <summary>
        /// Load the lobby scene.
        /// </summary>
        /// <param name="callback">The callback to invoke when lobby has fully loaded.</param>
        public static void LoadLobbyScene(Action callback)
        {
            // if content was prepared and contains a lobby scene, load this instead
            if (UsesOrganizationLobbyScene)
            {
                // The coroutines run on the shared app instance because this method is static, so
                // they stop if that object is disabled or destroyed.
                EchoApp.Instance.StartCoroutine(LoadOrganizationLobbySceneRoutine(callback));
                return;
            }
            
            // otherwise load default lobby scene
            EchoApp.Instance.StartCoroutine(LoadDefaultLobbySceneRoutine(callback));
        }
        
        /// <summary>
        /// Do preparations such as UI modifications before scenario is playing.
        /// </summary>
        public static void PrepareScenarioForOrganization(ScenarioData scenarioData)
        {
            PreparingScenario?.Invoke(scenarioData);
            Debug.Log($"[Guide] Preparing scenario");
        }

        /// <summary>
        /// Load the scenario scenes asynchronously with the shared scenario load information.
        /// </summary>
        /// <returns>The load operation, or null when the user has not signed in to an organization.</returns>
        public static ScenarioSceneLoadOperation LoadScenarioForOrganization()
        {
            // currentUser must be non-null here. With an empty organisation nothing is raised and
            // no load starts.
            if (string.IsNullOrEmpty(authentication.currentUser.organization))
            {
                Debug.LogError("Organization name is null or empty :: user has not yet signed in.");
                return null;
            }

            LoadingScenario?.Invoke();
            // This is cleared before loading, so EndSession during a load does not unload scene
            // instances that are not yet set.
            HasLoadedScenarioScenes = false;

            var loadOperation = new ScenarioSceneLoadOperation(multiplayer.SharedScenarioLoadInfo);
            loadOperation.OnComplete += OnScenarioScenesLoaded;
            
            Debug.Log($"[Guide] Loading scenario with catalog");
            return loadOperation;
        }

        /// <summary>
        /// End the current session by unloading scenes and disconnecting from network.
        /// </summary>
        public static void EndSession()
        {
            // The scene unloads are started but not awaited, so EndConnection runs before they
            // finish.
            scenarioPlaying.ResetScenarioStateValues();

            // only unload scenario scene if it had been loaded
            if (HasLoadedScenarioScenes)
            {
                EchoApp.Instance.StartCoroutine(UnloadScenarioScenesRoutine());
            }
            
            // only unload lobby if lobby is active in scene
            if (GetIsLobbySceneLoaded())
            {
                UnloadLobbyScene();
            }

            multiplayer.EndConnection();
        }

        /// <summary>
        /// Reset the scenario and start loading the lobby scene.
        /// </summary>
        public static void ReturnToLobbyScene()
        {
            scenarioPlaying.ResetScenarioStateValues();
            // Transparency is cleared before the list is reset, while the players it applies to
            // are still tracked.
            players.ClearPlayerTransparency();
            players.Reset();

            if (HasLoadedScenarioScenes)
            {
                // The routine raises both lobby events itself, so returning here avoids raising
                // them twice.
                EchoApp.Instance.StartCoroutine(UnloadScenarioAndLoadLobbyRoutine());
                return;
            }
            
            // if no scenario was loaded, do things needed to return back to lobby
            ReturningToLobby?.Invoke();
            ReturnedToLobby?.Invoke();
        }

        /// <summary>
        /// Method called when scenario has finished loading.
        /// </summary>
        /// <param name="interactableSceneInstance">The interactable scene instance that has been loaded.</param>
        /// <param name="modelSceneInstance">The model scene instance that has been loaded.</param>
        private static void OnScenarioScenesLoaded(SceneInstance interactableSceneInstance, SceneInstance modelSceneInstance)
        {
            // The instances are stored first, because every later unload goes through these
            // fields.
            _interactableSceneInstance = interactableSceneInstance;
            _modelSceneInstance = modelSceneInstance;

            HasLoadedScenarioScenes = true;
            // Cameras are removed from the model scene's root objects before that scene becomes
            // active.
            ScenarioSceneUtility.CleanRootGameObjectsFromCameras(modelSceneInstance.Scene);
            // The active scene receives newly created objects and supplies the scene lighting
            // settings.
            SceneManager.SetActiveScene(modelSceneInstance.Scene);
            // Interaction stays off until the scenario state reaches STARTED or CONTINUED.
            EnableInteraction(false);
            
            // The lobby is unloaded only after the scenario scenes have loaded, so it stays
            // present during loading.
            UnloadLobbyScene();
            HasLoadedLobbyScene = false;
            
            LoadedScenarioScenes?.Invoke();
        }

        /// <summary>
        /// Called when scenario state was changed to next state.
        /// </summary>
        /// <param name="newState">The new scenario state that has been changed to.</param>
        private static void OnScenarioStateChanged(ScenarioState newState)
        {
            // States that are not listed leave interaction unchanged.
            switch (newState)
            {
                case ScenarioState.STARTED:
                    EnableInteraction(true);
                    break;
                case ScenarioState.PAUSED:
                    EnableInteraction(false);
                    break;
                case ScenarioState.STOPPED:
                    EnableInteraction(false);
                    break;
                case ScenarioState.CONTINUED:
                    EnableInteraction(true);
                    break;
                case ScenarioState.RELOADED:
                    EnableInteraction(false);
                    break;
            }
        }

        /// <summary>
        /// Called when a new user is spectated.
        /// </summary>
        /// <param name="actorNumber">The actor number of the user being spectated.</param>
        private static void OnFocusedClientChanged(int actorNumber)
        {
            // if playing scenario individually, highlight the spectated user
            if (scenarioPlaying.CurrentPlayMode == ScenarioPlayMode.INDIVIDUAL)
            {
                // In other play modes, transparency is left unchanged here.
                players.SetTransparencyForAllExceptPlayer(actorNumber);
            }
        }

        /// <summary>
        /// When content system has done the content check, determine whether the organization uses a custom lobby.
        /// </summary>
        private static void OnContentCheckSuccess()
        {
            // determine if prepared organization has a custom lobby
            UsesOrganizationLobbyScene = ContentSystem.CheckIfOrganizationUsesLobby();
            if (UsesOrganizationLobbyScene)
            {
                Debug.Log($"[Guide] Organization uses custom lobby");
            }
        }

        /// <summary>
        /// Load lobby scene asynchronously with the use of addressables.
        /// </summary>
        /// <param name="callback">The callback when load operation has completed.</param>
        /// <returns>IEnumerator</returns>
        private static IEnumerator LoadOrganizationLobbySceneRoutine(Action callback)
        {
            // load the lobby scene with addressables
            var key = "lobby";
            // This key must match the lobby key checked by AddressableFileSystem. Additive mode
            // keeps the Guide base scene loaded.
            var handle = Addressables.LoadSceneAsync(key, LoadSceneMode.Additive);
            yield return handle;
            
            // wait for chosen organization lobby to load and activate it
            HasLoadedLobbyScene = true;
            // The instance is kept so the lobby can later be unloaded through Addressables rather
            // than by name.
            _organizationLobbySceneInstance = handle.Result;
            SceneManager.SetActiveScene(_organizationLobbySceneInstance.Scene);
            
            // fade into the lobby
            yield return spectating.FadeViewGrid(true);
            
            // invoke user callback
            callback?.Invoke();
        }

        /// <summary>
        /// Load the default lobby scene asynchronously.
        /// </summary>
        /// <param name="callback">The callback when load operation has completed.</param>
        /// <returns>IEnumerator</returns>
        private static IEnumerator LoadDefaultLobbySceneRoutine(Action callback)
        {
            // The default lobby is loaded by name, so it must be included in the build's scene
            // list.
            yield return SceneManager.LoadSceneAsync(DEFAULT_LOBBY_SCENE_NAME, LoadSceneMode.Additive);
            
            // wait for default lobby to load and activate it
            HasLoadedLobbyScene = true;
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(DEFAULT_LOBBY_SCENE_NAME));
            
            // fade into the lobby
            yield return spectating.FadeViewGrid(true);

            // invoke user callback
            callback?.Invoke();
        }

        /// <summary>
        /// Unload scenario and load lobby scene routine to return to lobby.
        /// </summary>
        /// <returns>IEnumerator</returns>
        private static IEnumerator UnloadScenarioAndLoadLobbyRoutine()
        {
            // fade out before loading lobby
            yield return spectating.FadeViewGrid(false);
            
            // This is raised after the fade-out and before the scenario scenes unload.
            ReturningToLobby?.Invoke();
            
            // The unload finishes before the lobby loads, so scenario and lobby are not both
            // loaded along this path.
            yield return UnloadScenarioScenesRoutine();

            // load the custom lobby
            if (UsesOrganizationLobbyScene)
            {
                // The callback is null here because ReturnedToLobby signals completion instead.
                yield return LoadOrganizationLobbySceneRoutine(null);
            }
            else
            {
                yield return LoadDefaultLobbySceneRoutine(null);
            }
			
            ReturnedToLobby?.Invoke();
        }
        
        /// <summary>
        /// Unload lobby scene.
        /// </summary>
        private static void UnloadLobbyScene()
        {
            // If organisation provided lobby - unload it with the use of addressables
            if (UsesOrganizationLobbyScene)
            {
                // A scene loaded through Addressables must be unloaded through Addressables with
                // its instance so its resources are released.
                Addressables.UnloadSceneAsync(_organizationLobbySceneInstance);
                return;
            }
            SceneManager.UnloadSceneAsync(DEFAULT_LOBBY_SCENE_NAME);
        }
        
        /// <summary>
        /// Check if lobby scene is active in scene list.
        /// </summary>
        /// <returns>True if lobby scene is loaded.</returns>
        private static bool GetIsLobbySceneLoaded()
        {
            // The organisation lobby name comes from the stored instance, so it reflects the last
            // loaded organisation lobby.
            var lobbySceneName = UsesOrganizationLobbyScene
                ? _organizationLobbySceneInstance.Scene.name
                : DEFAULT_LOBBY_SCENE_NAME;
            return SceneManager.GetSceneByName(lobbySceneName).isLoaded;
        }

        /// <summary>
        /// Unload scenario scenes asynchrounously.
        /// </summary>
        /// <returns>IEnumerator</returns>
        private static IEnumerator UnloadScenarioScenesRoutine()
        {
            // The interactable scene unloads before the model scene. The loaded flag is cleared
            // only after both unloads complete.
            yield return Addressables.UnloadSceneAsync(_interactableSceneInstance);
            yield return Addressables.UnloadSceneAsync(_modelSceneInstance);
            HasLoadedScenarioScenes = false;
        }
        
        #endregion
        
        #region Variables
        /// <summary>
        /// Default SCENE_NAME is set to Guide's default environment scene
        /// which is also required to start the Scenario workflow.
        /// </summary>
        public const string SCENE_NAME = "EchoGuide";

        /// <summary>
        /// Flag to determine if this app is the Guide.
        /// </summary>
        public static bool IsGuideApplication = false;
        
        /// <summary>
        /// The loaded scenario scenes and the loaded organization lobby scene.
        /// </summary>
        private static SceneInstance _interactableSceneInstance = new SceneInstance();
        private static SceneInstance _modelSceneInstance = new SceneInstance();
        private static SceneInstance _organizationLobbySceneInstance = new SceneInstance();
        
        /// <summary>
        /// The player list to keep track of player views locally.
        /// </summary>
        public static PlayerProxyList players;
        #endregion
    }
}
