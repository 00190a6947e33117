using System.Collections;
using Echo;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Maps explore session states to the status window text and progress bar, and handles leave and
/// guide-disconnect prompts.
/// </summary>
public class ExploreStatusUI : MonoBehaviour {
    [Header("Localization Strings")]
    [SerializeField] private LocalizedString statusStartingTitle;
    [SerializeField] private LocalizedString statusStartingText;
    [SerializeField] private LocalizedString statusConnectingTitle;
    [SerializeField] private LocalizedString statusConnectingText;
    [SerializeField] private LocalizedString statusScenarioWaitTitle;
    [SerializeField] private LocalizedString statusScenarioWaitText;
    [SerializeField] private LocalizedString statusScenarioPreparingTitle;
    [SerializeField] private LocalizedString statusScenarioPreparingText;
    [SerializeField] private LocalizedString statusScenarioPreparedTitle;
    [SerializeField] private LocalizedString statusScenarioPreparedText;
    [SerializeField] private LocalizedString statusScenarioLoadingTitle;
    [SerializeField] private LocalizedString statusScenarioLoadingText;
    [SerializeField] private LocalizedString statusScenarioLoadedTitle;
    [SerializeField] private LocalizedString statusScenarioLoadedText;
    [SerializeField] private LocalizedString statusScenarioStartTitle;
    [SerializeField] private LocalizedString statusScenarioStartText;
    [SerializeField] private LocalizedString statusScenarioPauseTitle;
    [SerializeField] private LocalizedString statusScenarioPauseText;
    [SerializeField] private LocalizedString statusScenarioContinueTitle;
    [SerializeField] private LocalizedString statusScenarioContinueText;
    [SerializeField] private LocalizedString statusScenarioStopTitle;
    [SerializeField] private LocalizedString statusScenarioStopText;
    
    [SerializeField] private LocalizedString statusPopupConnectionTitle;
    [SerializeField] private LocalizedString statusPopupConnectionText;
    [SerializeField] private LocalizedString statusPopupLeaveSessionTitle;
    [SerializeField] private LocalizedString statusPopupLeaveSessionText;

    [Header("Interface Components")]
    [SerializeField] private FadeableElement statusWindow;
    [SerializeField] private TMP_Text statusTitle;
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private GameObject statusBar;
    [SerializeField] private Image statusProgressBar;
    [SerializeField] private TMP_Text statusProgressText;

    [Header("Explore Status Events")] 
    [SerializeField] private UnityEvent onLeftRoom;
    [SerializeField] private UnityEvent onGuideLeftRoom;
    [SerializeField] private UnityEvent onLeaveSession;
    [SerializeField] private UnityEvent onDisconnect;

    [Header("Timings")]
    [SerializeField] float hideStatusBarAfterSeconds = 3f;

    ExploreMenuManager _exploreMenuManager;
    ContentSceneLoader _contentSceneLoader;
    Coroutine _statusBarProgressRoutine;

    void OnEnable() {
        // Subscribed on enable and removed on disable, so events reaching a disabled menu are
        // ignored.
        EchoExplore.multiplayer.LeftRoom += OnLeftRoom;
        EchoExplore.multiplayer.GuideLeftRoom += OnGuideLeftRoom;
        
        EchoExplore.ExploreStateChanged += OnExploreStateChanged;

        _exploreMenuManager = GetComponentInParent<ExploreMenuManager>();
        // Requires an ExploreMenuManager parent; it is used without a null check in several
        // handlers.
        _exploreMenuManager.onBack += OnBack;
        
        // Applies the current state at once, since the state may have changed while this was
        // disabled.
        OnExploreStateChanged(EchoExplore.CurrentState);
    }

    void OnDisable() {
        EchoExplore.multiplayer.LeftRoom -= OnLeftRoom;
        EchoExplore.multiplayer.GuideLeftRoom -= OnGuideLeftRoom;
        
        EchoExplore.ExploreStateChanged -= OnExploreStateChanged;
        
        if (_exploreMenuManager) {
            _exploreMenuManager.onBack -= OnBack;
        }
    }

    void OnLeftRoom() {
        onLeftRoom?.Invoke();
    }
    
    void OnGuideLeftRoom() {
        // Without a popup the disconnect event fires directly, so leaving never depends on one
        // existing.
        if (_exploreMenuManager.defaultPopup) {
            _exploreMenuManager.defaultPopup.OpenWithLocalizedText(statusPopupConnectionTitle, statusPopupConnectionText, false);
            // Added on every guide disconnect and never removed here, so the handler can stack on
            // the shared popup.
            _exploreMenuManager.defaultPopup.onButtonConfirm += ConfirmOnGuideLeftRoom;
            return;
        }
        ConfirmOnGuideLeftRoom();
    }
    
    void ConfirmOnGuideLeftRoom() {
        onGuideLeftRoom?.Invoke();
    }

    void OnBack() {
        // Without a popup, back does nothing; leaving the session needs the user's confirmation.
        if (_exploreMenuManager.defaultPopup) {
            _exploreMenuManager.defaultPopup.OpenWithLocalizedText(statusPopupLeaveSessionTitle, statusPopupLeaveSessionText, true);
            _exploreMenuManager.defaultPopup.onButtonConfirm += ConfirmBack;
        }
    }

    void ConfirmBack() {
        onLeaveSession?.Invoke();
    }


    void OnExploreStateChanged(ExploreState state) {
        // Guards against unassigned or destroyed text components, e.g. during scene teardown.
        if (statusText == null) {
            return;
        }

        switch (state) {
            case ExploreState.STARTING:
                statusWindow.Enable(false);
                statusBar.SetActive(false);
                SetStatusText(statusStartingTitle, statusStartingText);
                break;
            case ExploreState.WAITING_FOR_CONNECTION_WITH_GUIDE:
                statusWindow.Enable(false);
                SetStatusText(statusConnectingTitle, statusConnectingText);
                break;
            case ExploreState.WAITING_FOR_SCENARIO:
                statusWindow.Enable(false);
                SetStatusText(statusScenarioWaitTitle, statusScenarioWaitText);
                break;
            case ExploreState.PREPARING_SCENARIO:
                // Preparing hides the status window because the introduction popup takes its
                // place.
                statusWindow.Disable(false);
                ShowIntroductionContent();
                break;
            case ExploreState.PREPARED_SCENARIO:
                OnPreparationComplete();
                break;
            case ExploreState.LOADING_SCENARIO:
                SetStatusText(statusScenarioLoadingTitle, statusScenarioLoadingText);
                HideIntroductionContent();
                // The handle is kept so the loaded state can stop this routine; entering loading
                // twice leaves the first one running untracked.
                _statusBarProgressRoutine = StartCoroutine(StatusBarProgressUpdate());
                break;
            case ExploreState.LOADED_SCENARIO:
                statusWindow.Enable(false);
                // Stopped before hiding the bar so the routine cannot set the bar values again
                // after load.
                if (_statusBarProgressRoutine != null) StopCoroutine(_statusBarProgressRoutine);
                statusBar.SetActive(false);
                SetStatusText(statusScenarioLoadedTitle, statusScenarioLoadedText);
                // Each state starts its own hide timer without cancelling earlier ones, so an
                // older timer can hide a newer status early.
                StartCoroutine(StatusWindowHideTimer());
                break;
            case ExploreState.PLAYING_SCENARIO:
                statusWindow.Enable(false);
                SetStatusText(statusScenarioStartTitle, statusScenarioStartText);
                StartCoroutine(StatusWindowHideTimer());
                break;
            case ExploreState.PAUSED_SCENARIO:
                statusWindow.Enable(false);
                SetStatusText(statusScenarioPauseTitle, statusScenarioPauseText);
                StartCoroutine(StatusWindowHideTimer());
                break;
            case ExploreState.CONTINUED_SCENARIO:
                statusWindow.Enable(false);
                SetStatusText(statusScenarioContinueTitle, statusScenarioContinueText);
                StartCoroutine(StatusWindowHideTimer());
                break;
            case ExploreState.STOPPED_SCENARIO:
                statusWindow.Enable(false);
                SetStatusText(statusScenarioStopTitle, statusScenarioStopText);
                StartCoroutine(StatusWindowHideTimer());
                break;
        }
    }

    void SetStatusText(LocalizedString title, LocalizedString text) {
        LocalizationUtility.SetLocalizedString(statusTitle, title);
        LocalizationUtility.SetLocalizedString(statusText, text);
    }

    IEnumerator StatusBarProgressUpdate() {
        statusBar.SetActive(true);
        
        // The loader is found by polling once per frame until it exists in the loaded scene.
        while (_contentSceneLoader == null) {
            _contentSceneLoader = FindObjectOfType<ContentSceneLoader>();
            yield return null; // Wait for the SceneLoader to be found in next frame
        }

        // Unity's destroyed-object check ends the loop once the loader is unloaded, not only when
        // it is null.
        while (_contentSceneLoader) {
            statusProgressBar.fillAmount = _contentSceneLoader.loadingProgress;
            statusProgressText.text = _contentSceneLoader.loadingProgressSize;
            yield return new WaitForEndOfFrame();
        }
    }
    
    IEnumerator StatusWindowHideTimer() {
        yield return new WaitForSeconds(hideStatusBarAfterSeconds);
        // The window may be destroyed before the timer ends.
        if(statusWindow != null) statusWindow.Disable(false);
    }


    #region Introduction Content
    
    void ShowIntroductionContent() {
        Debug.Log("[Introduction] Showing introduction content");

        string scenarioTitle = "Scenario Titel";
        
        string scenarioInstructionText = "Je staat op het punt om een nieuwe omgeving te betreden waar een scenario afgespeeld gaat worden. \nEven geduld...";
        
        // Empty shared title or intro text falls back to the built-in defaults; a null value also
        // fails this check and replaces them.
        if (EchoExplore.multiplayer.SharedScenarioLoadInfo.scenarioTitle != "") {
            scenarioTitle = EchoExplore.multiplayer.SharedScenarioLoadInfo.scenarioTitle;
        }
        if (EchoExplore.multiplayer.SharedScenarioLoadInfo.scenarioIntroText != "") {
            scenarioInstructionText = EchoExplore.multiplayer.SharedScenarioLoadInfo.scenarioIntroText;
        }
        
        _exploreMenuManager.introductionPopup.SetIntroductionPopupTexts(scenarioTitle, scenarioInstructionText);
    }
    
    void HideIntroductionContent() {
        _exploreMenuManager.introductionPopup.HideIntroductionPopup();
    }

    void OnPreparationComplete() {
        _exploreMenuManager.introductionPopup.OnExploreScenarioPreparationComplete();
    }
    
    #endregion
    
    
    struct StatusText {
        public string title;
        public string text;

        public StatusText(string title, string text) {
            this.title = title;
            this.text = text;
        }
    }
}
