using System;
using Echo;
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller class responsible for user input when in a running scenario.
/// This scenario can be controlled using the controls like starting, stopping
/// or pausing the scenario.
/// </summary>
public class ScenarioPlayerControls : MonoBehaviour
{
    [Header("Buttons")]
    [SerializeField] private Button playButton;
    [SerializeField] private Button pauseButton;
    [SerializeField] private Button stopButton;
    
    [SerializeField] private TMP_Text timerText;

    [Header("References")] 
    [SerializeField] private ScenarioInfoHolder scenarioInfoHolder;

    private ScenarioPlayer _scenarioPlayer;
    private const string ZERO_TIME = "00:00:00";

    /// <summary>
    /// Retrieve the current scenario player.
    /// </summary>
    private void Awake()
    {
        _scenarioPlayer = EchoGuide.scenarioPlaying;
    }

    /// <summary>
    /// Resets the player controls and subscribes to scenario state changes.
    /// </summary>
    private void OnEnable()
    {
        ResetPlayerControls();
        // Subscribed after the reset, so the controls always start from idle and then follow live
        // state changes.
        _scenarioPlayer.ScenarioStateChanged += OnScenarioStateChange;
    }

    /// <summary>
    /// Unsubscribes from scenario state changes.
    /// </summary>
    private void OnDisable()
    {
        _scenarioPlayer.ScenarioStateChanged -= OnScenarioStateChange;
    }

    /// <summary>
    /// Update the timer on the scenario if it has been started.
    /// </summary>
    private void Update()
    {
        // The timer runs only while the state is STARTED; when paused or stopped the last shown
        // value stays.
        if (_scenarioPlayer.CurrentState != ScenarioState.STARTED)
        {
            return;
        }

        UpdateTimer();
    }
    
    public void StartScenario()
    {
        // The play button acts in three ways: it resumes a paused scenario, starts a freshly
        // initialized one, or restarts a reloaded one through the network according to the play
        // mode. In any other state it does nothing.
        switch (_scenarioPlayer.CurrentState)
        {
            case ScenarioState.PAUSED:
                _scenarioPlayer.ContinueScenario();
                break;
            case ScenarioState.INITIALIZED_SCENARIO_VALUES:
                _scenarioPlayer.StartScenario();
                break;
            case ScenarioState.RELOADED:
                EchoGuide.scenarioNetwork.RestartScenarioBasedOnPlayMode();
                break;
        }
    }

    /// <summary>
    /// Pause the current scenario, when it has been started.
    /// </summary>
    public void PauseScenario()
    {
        _scenarioPlayer.PauseScenario();
    }

    /// <summary>
    /// Stop a running scenario by sending it to the scenario player.
    /// </summary>
    public void StopScenario()
    {
        _scenarioPlayer.StopScenario();
    }
    
    private void ResetPlayerControls()
    {
        playButton.interactable = true;
        pauseButton.interactable = false;
        stopButton.interactable = false;
        scenarioInfoHolder.backButton.interactable = true;

        timerText.text = ZERO_TIME;
    }
    
    /// <summary>
    /// Subscribe to scenario state changes. Update button states etc.
    /// </summary>
    private void OnScenarioStateChange(ScenarioState newState)
    {
        switch (newState)
        {
            case ScenarioState.STARTED:
                // Cleared only on a fresh start; a continue keeps the elapsed time shown.
                timerText.text = ZERO_TIME;
                UpdateButtonsForStartedOrContinued();
                break;
            case ScenarioState.CONTINUED:
                UpdateButtonsForStartedOrContinued();
                break;
            case ScenarioState.PAUSED:
                playButton.interactable = true;
                pauseButton.interactable = false;
                stopButton.interactable = true;
                break;
            case ScenarioState.STOPPED:
                // After a stop every control is locked. Only a reload makes play available again.
                playButton.interactable = false;
                pauseButton.interactable = false;
                stopButton.interactable = false;
                scenarioInfoHolder.backButton.interactable = true;
                break;
            case ScenarioState.RELOADED:
                timerText.text = ZERO_TIME;
                playButton.interactable = true;
                pauseButton.interactable = false;
                stopButton.interactable = false;
                scenarioInfoHolder.backButton.interactable = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// When a scenario is started or continued, editing the progress is no longer required. Therefore,
    /// the back button is no longer accessible.
    /// </summary>
    private void UpdateButtonsForStartedOrContinued()
    {
        playButton.interactable = false;
        pauseButton.interactable = true;
        stopButton.interactable = true;
        
        // The back button is locked while running and released again on stop or reload.
        scenarioInfoHolder.backButton.interactable = false;
    }

    private void UpdateTimer()
    {
        timerText.text = GetFormattedTime(_scenarioPlayer.TimeSinceScenarioStarted);
    }
    
    /// <summary>
    /// Calculates the hours, minutes and seconds from a float and formats it to a given time format
    /// </summary>
    /// <param name="timeSinceScenarioStarted">runtime of the current scenario</param>
    /// <returns>formatted time string</returns>
    private string GetFormattedTime(float timeSinceScenarioStarted)
    {
        TimeSpan time = TimeSpan.FromSeconds(timeSinceScenarioStarted);
        
        // Total hours are used instead of the hours component, so runs of a day or more keep
        // counting. For example, 90061 seconds shows as 25:01:01.
        int hours = Mathf.FloorToInt((float)time.TotalHours);
        int minutes = time.Minutes;
        int seconds = time.Seconds;
        
        // Each field is padded to at least two digits; hours can grow wider, such as 100:00:00.
        return $"{hours:00}:{minutes:00}:{seconds:00}";
    }
}
