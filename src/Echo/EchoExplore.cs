using Echo.Networking;
using Echo.Scenario;
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.XR.Management;

namespace Echo
{
    /// <summary>
    /// Participant app. It owns the session state machine, the desktop/VR switch and the additive
    /// lobby and scenario scenes.
    /// </summary>
    public class EchoExplore : EchoApp
    {
        public const string PRODUCT_NAME = "Echo Explore";

        public static ConnectionSystem connection;
        public static ExploreMultiplayerSystem multiplayer;
        public static ContentSystem content;
        public static ColorPresetSystem colorPresets;
        public static VoiceChatSystem voice;
        public static ImageFileSystem images;
        public static VideoFileSystem videos;
        public static CacheSystem caching;
        public static ScreenSystem screen;
        public static LocalizationSystem localization;

        public static bool IsExploreApplication;
        /// <summary>
        /// Set once InitializeExploreMode has run in Awake, whatever mode was chosen.
        /// </summary>
        public static bool InitializedExporeMode;

        public const string PRE_SCENE_NAME = "PreScene";
        public const string SCENE_NAME = "EchoExplore";
        public const string PLAYER_TAG = "Player";

        [Header("Presentation Modes")]
        [SerializeField] private ExploreMode exploreMode;
        [SerializeField] private GameObject[] exploreModeObjects = null;

        public static PlayerProxyList players;
        /// <summary>
        /// Setter is private; every change goes through SetCurrentState so listeners see it.
        /// </summary>
        public static ExploreState CurrentState { get; private set; }
        public static event Action<ExploreState> ExploreStateChanged;

        private static SceneInstance _interactableSceneInstance;
        private static SceneInstance _modelSceneInstance;
        private static SceneInstance _organizationLobbySceneInstance;

        public static ExploreMode CurrentExploreMode
        {
            get
            {
                var exploreInstance = Instance as EchoExplore;
                if (exploreInstance == null)
                {
                    Debug.LogWarning($"Tried getting explore mode from non-explore instance: {Instance}");
                    // Falls back to Desktop when the running app is not Explore, so callers never
                    // get an unset mode.
                    return ExploreMode.Desktop;
                }
                return exploreInstance.exploreMode;
            }
        }

        public static bool HasLoadedScenarioScenes =>
            CurrentState == ExploreState.LOADED_SCENARIO ||
            CurrentState == ExploreState.PLAYING_SCENARIO ||
            CurrentState == ExploreState.PAUSED_SCENARIO ||
            CurrentState == ExploreState.CONTINUED_SCENARIO ||
            CurrentState == ExploreState.STOPPED_SCENARIO;

        protected override void Awake()
        {
            base.Awake();
            // A duplicate destroys itself in base.Awake and must not take over the static systems.
            if (Instance != this) return;

            connection = GetComponent<ConnectionSystem>();
            content = GetComponent<ContentSystem>();
            caching = GetComponent<CacheSystem>();
            screen = GetComponent<ScreenSystem>();
            localization = GetComponent<LocalizationSystem>();

            multiplayer = GetComponent<ExploreMultiplayerSystem>();
            // Subscriptions are made on the static multiplayer system and never removed here.
            multiplayer.JoinedRoom += OnJoinedRoom;
            multiplayer.LeftRoom += OnLeftRoom;
            multiplayer.ConnectedToMaster += OnConnectedToMaster;
            multiplayer.RejoinedLobbyScene += OnRejoinedLobbyScene;
            multiplayer.ScenarioStateChangeRequested += OnScenarioStateChangeRequested;

            colorPresets = GetComponent<ColorPresetSystem>();
            voice = GetComponentInChildren<VoiceChatSystem>();
            images = GetComponentInChildren<ImageFileSystem>();
            videos = GetComponentInChildren<VideoFileSystem>();

            players = new PlayerProxyList();

            IsExploreApplication = true;

            // Runs last so the static systems above are set before the mode objects are switched
            // on.
            InitializeExploreMode(exploreMode);
        }


        private void OnEnable()
        {
            ExploreStateChanged += LogStateChange;
        }

        private void OnDisable()
        {
            ExploreStateChanged -= LogStateChange;
            // Tears down XR when the component is disabled as well as on quit; DeinitializeXR does
            // nothing if no loader is active.
            DeinitializeXR();
        }

        private void Start()
        {
            Debug.unityLogger.filterLogType = LogType.Exception;

            // STARTING is raised before the lobby load so listeners see the lobby states in order.
            SetCurrentState(ExploreState.STARTING);
            LoadDefaultLobbyScene();
        }

        private void OnApplicationQuit()
        {
            DeinitializeXR();
        }

        /// <summary>
        /// The passed mode is always overridden: "-vr" on the command line selects VR and anything
        /// else selects Desktop.
        /// </summary>
        public void InitializeExploreMode(ExploreMode mode)
        {
            // Check for VR command line argument
            string[] args = Environment.GetCommandLineArgs();
            bool foundVRArgument = false;
            foreach (string arg in args)
            {
                if (arg == "-vr")
                {
                    Debug.Log("Explore started in VR mode");
                    mode = ExploreMode.VR;
                    foundVRArgument = true;
                    break;
                }
            }

            // Use default desktop mode if option
            // was not supplied as command line argument
            if (foundVRArgument == false)
            {
                Debug.Log("Explore started in Desktop mode");
                mode = ExploreMode.Desktop;
            }

            switch (mode)
            {
                case ExploreMode.Desktop:
                    // Index 0 must be the desktop rig and index 1 the VR rig; fewer than two
                    // entries throws here.
                    exploreModeObjects[0].SetActive(true);
                    exploreModeObjects[1].SetActive(false);
                    DeinitializeXR();
                    break;
                case ExploreMode.VR:
                    exploreModeObjects[0].SetActive(false);
                    exploreModeObjects[1].SetActive(true);
                    StartCoroutine(InitializeXR());
                    break;
            }

            exploreMode = mode;
            InitializedExporeMode = true;
        }

        // XR

        private static IEnumerator InitializeXR()
        {
            // A null activeLoader after this yield means no configured loader started.
            yield return XRGeneralSettings.Instance.Manager.InitializeLoader();

            if (XRGeneralSettings.Instance.Manager.activeLoader == null)
            {
                Debug.LogError("Initializing XR Failed. Check Editor or Player log for details.");
            }
            else
            {
                Debug.Log("Starting VR...");
                XRGeneralSettings.Instance.Manager.StartSubsystems();
                yield return null;
            }
        }

        private static void DeinitializeXR()
        {
            if (XRGeneralSettings.Instance.Manager.activeLoader != null)
            {
                XRGeneralSettings.Instance.Manager.StopSubsystems();
                XRGeneralSettings.Instance.Manager.DeinitializeLoader();
            }
        }

        // Networking

        private void OnJoinedRoom()
        {
            SetCurrentState(ExploreState.WAITING_FOR_SCENARIO);
        }

        private void OnLeftRoom()
        {
            SetCurrentState(ExploreState.WAITING_FOR_CONNECTION_WITH_GUIDE);
        }

        private void OnConnectedToMaster()
        {
            SetCurrentState(ExploreState.WAITING_FOR_CONNECTION_WITH_GUIDE);
        }

        private void OnRejoinedLobbyScene()
        {
            players.Reset();
            SetCurrentState(ExploreState.WAITING_FOR_SCENARIO);
        }

        private void OnScenarioStateChangeRequested(ScenarioStateChangeRequest stateChange)
        {
            switch (stateChange)
            {
                case ScenarioStateChangeRequest.SCENARIO_LOAD_STARTED:
                    SetCurrentState(ExploreState.LOADING_SCENARIO);
                    break;
                case ScenarioStateChangeRequest.SCENARIO_STARTED:
                    EnableInteraction(true);
                    SetCurrentState(ExploreState.PLAYING_SCENARIO);
                    break;
                case ScenarioStateChangeRequest.SCENARIO_PAUSED:
                    EnableInteraction(false);
                    SetCurrentState(ExploreState.PAUSED_SCENARIO);
                    break;
                case ScenarioStateChangeRequest.SCENARIO_STOPPED:
                    EnableInteraction(false);
                    SetCurrentState(ExploreState.STOPPED_SCENARIO);
                    break;
                case ScenarioStateChangeRequest.SCENARIO_CONTINUED:
                    EnableInteraction(true);
                    SetCurrentState(ExploreState.CONTINUED_SCENARIO);
                    // CONTINUED is announced, then the state moves on to PLAYING silently, so
                    // listeners see the resume once and later checks see a playing scenario.
                    SetCurrentState(ExploreState.PLAYING_SCENARIO, false);
                    break;
                case ScenarioStateChangeRequest.SCENARIO_RELOADED:
                    // Only interaction is stopped; the state is left for the following load
                    // requests to change.
                    EnableInteraction(false);
                    break;
            }
        }

        // Scenes

        public static void MoveGameObjectToScene(GameObject gameObject)
        {
            // Moves objects into the persistent app scene so they survive unloading of lobby and
            // scenario scenes.
            Scene scene = SceneManager.GetSceneByName(SCENE_NAME);
            SceneManager.MoveGameObjectToScene(gameObject, scene);
        }

        public static AsyncOperation LoadPreScene()
        {
            return SceneManager.LoadSceneAsync(PRE_SCENE_NAME, LoadSceneMode.Additive);
        }

        public static AsyncOperation UnloadPreScene()
        {
            return SceneManager.UnloadSceneAsync(PRE_SCENE_NAME);
        }

        public static ScenarioPreparationOperation PrepareScenarioForOrganization()
        {
            SetCurrentState(ExploreState.PREPARING_SCENARIO);

            // Both operations read the shared load info, so prepare and load act on the same
            // scenario.
            ScenarioPreparationOperation operation = new ScenarioPreparationOperation(multiplayer.SharedScenarioLoadInfo);
            operation.OnComplete += OnScenarioPrepared;
            return operation;
        }

        public static ScenarioSceneLoadOperation LoadScenarioForOrganization()
        {
            SetCurrentState(ExploreState.LOADING_SCENARIO);

            ScenarioSceneLoadOperation operation = new ScenarioSceneLoadOperation(multiplayer.SharedScenarioLoadInfo);
            operation.OnComplete += OnScenarioScenesLoaded;
            return operation;
        }

        public static void UnloadScenarioScenes()
        {
            Addressables.UnloadSceneAsync(_interactableSceneInstance);
            Addressables.UnloadSceneAsync(_modelSceneInstance);
        }

        public static void ResetScenesAfterLeavingRoom()
        {
            // The pre-scene is only guaranteed loaded while a scenario load is in progress, so it
            // is unloaded only in that state.
            if (CurrentState == ExploreState.LOADING_SCENARIO)
            {
                UnloadPreScene();
            }

            if (HasLoadedScenarioScenes)
            {
                UnloadScenarioScenes();
            }

            // Lobby scene queried by name; if the instance was never set, the lookup finds no
            // loaded scene.
            if (multiplayer.CanUseOrganizationLobby && GetIsOrganizationLobbySceneLoaded())
            {
                UnloadOrganizationLobbyScene();
            }

            // Always ends with the default lobby; the routine returns at once if it is already
            // loaded.
            LoadDefaultLobbyScene();
        }

        public static void LoadDefaultLobbyScene(Action callback = null)
        {
            Instance.StartCoroutine(LoadDefaultLobbySceneRoutine(callback));
        }

        public static void LoadOrganizationLobbyScene(Action callback = null)
        {
            Instance.StartCoroutine(LoadOrganizationLobbySceneRoutine(callback));
        }

        public static bool GetIsOrganizationLobbySceneLoaded()
        {
            Scene scene = _organizationLobbySceneInstance.Scene;
            scene = SceneManager.GetSceneByName(scene.name);
            return scene.isLoaded;
        }

        public static UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<SceneInstance> UnloadOrganizationLobbyScene()
        {
            return Addressables.UnloadSceneAsync(_organizationLobbySceneInstance);
        }

        public static AsyncOperation UnloadDefaultLobbyScene()
        {
            return SceneManager.UnloadSceneAsync(DEFAULT_LOBBY_SCENE_NAME);
        }

        public static Coroutine ReplaceDefaultLobbyWithOrganizationLobby()
        {
            return Instance.StartCoroutine(ReplaceDefaultLobbyWithOrganizationLobbyRoutine());
        }

        private static IEnumerator ReplaceDefaultLobbyWithOrganizationLobbyRoutine()
        {
            // Fade out first so the unload and load happen behind a black screen, then fade back
            // in.
            yield return screen.Fade.FadeScreenRoutine(false);
            yield return UnloadDefaultLobbyScene();
            yield return LoadOrganizationLobbySceneRoutine(null);
            yield return screen.Fade.FadeScreenRoutine(true);
        }

        private static IEnumerator LoadDefaultLobbySceneRoutine(Action callback)
        {
            if (SceneManager.GetSceneByName(DEFAULT_LOBBY_SCENE_NAME).isLoaded)
            {
                yield break;
            }

            SetCurrentState(ExploreState.LOADING_LOBBY);
            yield return SceneManager.LoadSceneAsync(DEFAULT_LOBBY_SCENE_NAME, LoadSceneMode.Additive);
            // The loaded lobby becomes the active scene so new objects are created in it.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(DEFAULT_LOBBY_SCENE_NAME));
            SetCurrentState(ExploreState.LOADED_LOBBY);
            callback?.Invoke();
        }

        private static IEnumerator LoadOrganizationLobbySceneRoutine(Action callback)
        {
            SetCurrentState(ExploreState.LOADING_LOBBY);

            // The organization lobby comes from Addressables under the key "lobby", not from build
            // settings.
            var lobbySceneHandle = Addressables.LoadSceneAsync("lobby", LoadSceneMode.Additive);
            yield return lobbySceneHandle;
            _organizationLobbySceneInstance = lobbySceneHandle.Result;
            SceneManager.SetActiveScene(_organizationLobbySceneInstance.Scene);

            SetCurrentState(ExploreState.LOADED_LOBBY);
            callback?.Invoke();
        }

        private static void OnScenarioPrepared()
        {
            SetCurrentState(ExploreState.PREPARED_SCENARIO);
        }

        private static void OnScenarioScenesLoaded(SceneInstance interactableSceneInstance, SceneInstance modelSceneInstance)
        {
            _interactableSceneInstance = interactableSceneInstance;
            _modelSceneInstance = modelSceneInstance;

            // Cameras are stripped from the model scene roots before it is made active, leaving
            // the app's own cameras as the only ones.
            ScenarioSceneUtility.CleanRootGameObjectsFromCameras(modelSceneInstance.Scene);
            SceneManager.SetActiveScene(modelSceneInstance.Scene);
            // Physics stays off until the guide starts the scenario.
            EnableInteraction(false);

            SetCurrentState(ExploreState.LOADED_SCENARIO);
            // LOADED_SCENARIO is raised before the lobby and pre-scene are unloaded; the network
            // event is raised only after both unloads finish.
            Instance.StartCoroutine(OnScenarioScenesLoadedRoutine());
        }

        private static IEnumerator OnScenarioScenesLoadedRoutine()
        {
            if (multiplayer.CanUseOrganizationLobby)
            {
                yield return UnloadOrganizationLobbyScene();
            }
            else
            {
                yield return UnloadDefaultLobbyScene();
            }

            yield return UnloadPreScene();
            EchoNetwork.RaiseScenarioLoadedForExplore();
        }

        /// <summary>
        /// With invokeEvent false the state changes without notifying anyone, including the logger.
        /// </summary>
        private static void SetCurrentState(ExploreState newState, bool invokeEvent = true)
        {
            CurrentState = newState;

            if (invokeEvent)
            {
                ExploreStateChanged?.Invoke(newState);
            }
        }

        private static void LogStateChange(ExploreState state)
        {
            Debug.Log($"[Explore] {state}");
        }
    }
}
