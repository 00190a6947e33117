using System.Collections;
using Echo;
using Echo.Networking;
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Holds the functionality to load a scenario in multiplayer or singleplayer mode and to 
/// load the scenario scene.
/// </summary>
public class ScenarioLoading : MonoBehaviour
{
    [Header("Localization Strings")]
    [SerializeField] private LocalizedString _scenarioLoadingPopupTitle;
    [SerializeField] private LocalizedString _scenarioLoadingPopupSingleplayer;
    [SerializeField] private LocalizedString _scenarioLoadingPopupMultiplayer;
    [SerializeField] private LocalizedString _scenarioLoadingPopupNoParticipantsTitle;
    [SerializeField] private LocalizedString _scenarioLoadingPopupNoParticipantsText;
    [SerializeField] private LocalizedString _scenarioLoadingButtonIntroduction;
    [SerializeField] private LocalizedString _scenarioLoadingButtonLoading;
    [SerializeField] private LocalizedString _scenarioLoadingButtonEnter;
    [SerializeField] private LocalizedString _scenarioLoadingButtonWaiting;
    [SerializeField] private LocalizedString _lobbyLoadingButtonLoading;

    [Header("Components")]
    [SerializeField] private Button _loadSingleplayerButton;
    [SerializeField] private Button _loadMultiplayerButton;
    [SerializeField] private Button _loadSceneButton;
    [SerializeField] private GameObject _loadSceneIndicator;
    [SerializeField] private TMP_Text _loadSceneButtonText;
    
    [Header("Events")]
    [SerializeField] private UnityEvent _onLoadingComplete;

    private Button _backButton;
    
    private bool _allPlayersPreparedScenario;
    private ScenarioSceneLoadOperation _sceneLoadOperation;
    private bool _allPlayersLoadedScenarioScene;
    private bool _allPlayersInitializedScenario;
    private ScenarioUIManager _manager;
    private ScenarioPlayMode scenarioMode;
    
    /// <summary>
    /// Initializes all required references. The manager holds the functionality to select 
    /// and de-select a scenario. The back button is used to disable it when loading 
    /// the scenario.
    /// </summary>
    private void Awake()
    {
        _manager = GetComponentInParent<ScenarioUIManager>();
        // Assumes a ScenarioInfoHolder in the parents. Its back button is locked while loading and
        // released when loading completes or is reset.
        _backButton = GetComponentInParent<ScenarioInfoHolder>().backButton;
    }

    /// <summary>
    /// Sets up the loading buttons, sets the wait values to false and adds a 
    /// callback to the guide event from the session.
    /// </summary>
    private void OnEnable()
    {
        ResetLoadButtons();
        
        // Flags are cleared on each enable, so session signals received before this panel opened
        // do not count toward the current load.
        _allPlayersPreparedScenario = false;
        _allPlayersLoadedScenarioScene = false;
        _allPlayersInitializedScenario = false;
        
        // Subscribed only while enabled. A signal raised while the panel is disabled is lost, and
        // the wait loops never finish.
        EchoGuide.multiplayer.SessionUpdate += OnSessionUpdate;
    }

    /// <summary>
    /// Removes the session event callback.
    /// </summary>
    private void OnDisable()
    {
        EchoGuide.multiplayer.SessionUpdate -= OnSessionUpdate;
    }
    
    /// <summary>
    /// Sets up the scenario loading process in a singleplayer context.
    /// </summary>
    public void LoadSinglePlayerScenario()
    {
        LoadScenario(ScenarioPlayMode.INDIVIDUAL, _scenarioLoadingPopupSingleplayer);
    }

    /// <summary>
    /// Sets up the scenario loading process in a multiplayer context.
    /// </summary>
    public void LoadMultiplayerScenario()
    {
        LoadScenario(ScenarioPlayMode.GROUP, _scenarioLoadingPopupMultiplayer);
    }

    /// <summary>
    /// When attempting to load a scenario, first check if there are users in the lobby.
    /// If the user did, open the popup on wich the user can select a mode. If not,
    /// notify the user instead and give the context a chance to retry.
    /// </summary>
    private void LoadScenario(ScenarioPlayMode mode, LocalizedString popupText)
    {
        // All load buttons are locked until the popup answers, which prevents starting two loads
        // at once.
        _loadSingleplayerButton.interactable = false;
        _loadMultiplayerButton.interactable = false;
        _loadSceneButton.interactable = false;
        
        Popup popup = GetComponentInParent<GuideMenuManager>().defaultPopup;

        if (popup != null)
        {
            // A load is offered only when at least one real or fake participant is present;
            // otherwise only a notice is shown.
            if (EchoGuide.multiplayer.HasExploresInLobby || EchoGuide.multiplayer.HasFakePlayersConnected)
            {
                popup.OpenWithLocalizedText(_scenarioLoadingPopupTitle, popupText, true);
                // The handlers are added on every call and never removed here; this relies on the
                // popup clearing its handlers itself, or a later confirm would run old ones as
                // well.
                popup.onButtonConfirm += OnScenarioLoadButtonClick;
                popup.onButtonCancel += ResetLoadButtons;
                // The mode is stored for use on confirm, when it is sent to the session.
                scenarioMode = mode;
            } 
            else
            {
                // Confirming the notice only restores the buttons, so the user can try again.
                popup.OpenWithLocalizedText(_scenarioLoadingPopupNoParticipantsTitle, _scenarioLoadingPopupNoParticipantsText, false);
                popup.onButtonConfirm += ResetLoadButtons;
            }
        }
    }
    
    /// <summary>
    /// Loads the corresponding scenario scene into the physical world.
    /// Must be called after the lobby scene is loaded.
    /// </summary>
    public void LoadScenarioScene()
    {
        StartCoroutine(LoadScenarioSceneRoutine());
    }

    /// <summary>
    /// Switched UI elements around to notify the user to wait for the lobby scene to 
    /// load. When both the lobby and scenario are loaded, the button can be pressed to
    /// enter the scenario. 
    /// </summary>
    public void DisplayLobbyLoadingFeedback()
    {
        DisablePlayModeButtons();
        
        _loadSceneButton.gameObject.SetActive(true);
        _backButton.interactable = false;
        LocalizationUtility.SetLocalizedString(_loadSceneButtonText, _lobbyLoadingButtonLoading);
        _loadSceneIndicator.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Sets the flag for checking if the user can return back to the preselection and sets
    /// the selected play mode.
    /// </summary>
    private void OnScenarioLoadButtonClick()
    {
        _manager.hasSelectedScenario = true;
        SetMultiplayerMode();
    }

    /// <summary>
    /// Sets all buttons to their default values.
    /// </summary>
    private void ResetLoadButtons()
    {
        EnablePlayModeButtons();
        
        _loadSceneButton.gameObject.SetActive(false);
        _loadSceneIndicator.gameObject.SetActive(false);
        _loadSingleplayerButton.interactable = true;
        _loadMultiplayerButton.interactable = true;
        _loadSceneButton.interactable = false;
        _backButton.interactable = true;
        LocalizationUtility.SetLocalizedString(_loadSceneButtonText, _scenarioLoadingButtonIntroduction);
    }

    /// <summary>
    /// Sets the scenario mode and prepared the scenario.
    /// </summary>
    private void SetMultiplayerMode()
    {
        // The mode is published to the session property before preparation starts, so other
        // players know it when they prepare.
        GuidePUNSession.SetGuideProperty("ScenarioPlayMode", scenarioMode);
        EchoGuide.scenarioPlaying.CurrentPlayMode = scenarioMode;
        
        PrepareScenarioContent();
    }
    
    /// <summary>
    /// Starts the scenario preparation procedure and waits for all users to download
    /// the scenario.
    /// </summary>
    private void PrepareScenarioContent()
    {
        EchoGuide.PrepareScenarioForOrganization(EchoGuide.scenarios.SelectedScenario);
        StartCoroutine(WaitForExploresToFinishDownload());
    }
    
    /// <summary>
    /// Waits until the scenario UI has faded out, then starts the scene loading procedure.
    /// </summary>
    private IEnumerator LoadScenarioSceneRoutine()
    {
        // The view grid is faded out fully before the scene load begins.
        RawImageFadeOperation fadeOperation = EchoGuide.spectating.FadeViewGrid(false);

        while (!fadeOperation.IsDone)
        {
            yield return null;
        }

        _sceneLoadOperation = EchoGuide.LoadScenarioForOrganization();

        _loadSceneButton.interactable = false;
        LocalizationUtility.SetLocalizedString(_loadSceneButtonText, _scenarioLoadingButtonLoading);
        _loadSceneIndicator.gameObject.SetActive(true);

        // The UI stays in a loading state until the local load ends; only then does waiting for
        // the others start.
        while (!_sceneLoadOperation.IsDone)
        {
            yield return null;
        }

        StartCoroutine(WaitForExploresToFinishSceneLoad());
    }

    /// <summary>
    /// Checks if a signal is send that a certain step is reached using a wait boolean.
    /// </summary>
    private void OnSessionUpdate(GuideSessionUpdate update)
    {
        switch (update)
        {
            case GuideSessionUpdate.ALL_PLAYERS_LOADED_SCENARIO_SCENE:
                _allPlayersLoadedScenarioScene = true;
                break;
            case GuideSessionUpdate.ALL_EXPLORES_PREPARED_SCENARIO:
                _allPlayersPreparedScenario = true;
                break;
            case GuideSessionUpdate.ALL_PLAYERS_INITIALIZED_SCENARIO:
                _allPlayersInitializedScenario = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Hides the start button when downloading the scenario and shows the indicator.
    /// Shows the button when the scenario downloaded correctly for all explores.
    /// </summary>
    private IEnumerator WaitForExploresToFinishDownload()
    {
        DisablePlayModeButtons();
        
        _loadSceneButton.gameObject.SetActive(true);
        _backButton.interactable = false;
        LocalizationUtility.SetLocalizedString(_loadSceneButtonText, _scenarioLoadingButtonIntroduction);
        _loadSceneIndicator.gameObject.SetActive(true);
        
        // Waits with no timeout. If the all-prepared signal never comes, the spinner stays up and
        // the back button stays locked.
        while (!_allPlayersPreparedScenario)
        {
            yield return null;
        }
        
        _loadSceneIndicator.gameObject.SetActive(false);
        _loadSceneButton.interactable = true;
        LocalizationUtility.SetLocalizedString(_loadSceneButtonText, _scenarioLoadingButtonEnter);
    }

    /// <summary>
    /// Fades the UI and initializes the fade-in after a corresponding boolean is set to true.
    /// Does some value-setting operations.
    /// </summary>
    private IEnumerator WaitForExploresToFinishSceneLoad()
    {
        LocalizationUtility.SetLocalizedString(_loadSceneButtonText, _scenarioLoadingButtonWaiting);

        // Both the loaded and the initialized signals are required, in any order, before fading
        // back in.
        while (!_allPlayersLoadedScenarioScene || !_allPlayersInitializedScenario)
        {
            yield return null;
        }
        
        RawImageFadeOperation fadeOperation = EchoGuide.spectating.FadeViewGrid(true);

        while (!fadeOperation.IsDone)
        {
            yield return null;
        }
        
        // The back button is released only after the fade-in, just before listeners are told
        // loading is done.
        _backButton.interactable = true;
        _onLoadingComplete?.Invoke();
    }

    private void EnablePlayModeButtons()
    {
        // Which play mode buttons appear depends on the signed-in user's organization; unsupported
        // modes stay hidden.
        OrganizationContent content = EchoGuide.authentication.currentUser.organization_content;
            
        if (content.SupportsPlayMode(ScenarioPlayMode.INDIVIDUAL))
        {
            _loadSingleplayerButton.gameObject.SetActive(true);
        }

        if (content.SupportsPlayMode(ScenarioPlayMode.GROUP))
        {
            _loadMultiplayerButton.gameObject.SetActive(true);
        }
    }

    private void DisablePlayModeButtons()
    {
        _loadSingleplayerButton.gameObject.SetActive(false);
        _loadMultiplayerButton.gameObject.SetActive(false);
    }
}
