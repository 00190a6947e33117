using Echo;
using Echo.Networking;
using System.Collections;
using UnityEngine;

/// <summary>
/// Starts scenario preparation on load, then loads the scenario scene after the screen fade while
/// exposing progress for the UI.
/// </summary>
public class ContentSceneLoader : MonoBehaviour
{
    #region Properties

    public float loadingProgress { get; private set; }
    public string loadingProgressSize { get; private set; } = "";

    #endregion

    #region Private Fields

    private ScenarioSceneLoadOperation _sceneLoadOperation;
    const float LOAD_SCENE_DELAY = 0.5f;

    #endregion

    #region Unity Methods

    private void Start()
    {
        EchoExplore.multiplayer.ScenarioStateChangeRequested += OnScenarioStateChangeRequested;

        Debug.Log($"[{nameof(ContentSceneLoader)}] Preparing scenario for organization.");
        EchoExplore.PrepareScenarioForOrganization();
    }

    private void OnDestroy()
    {
        EchoExplore.multiplayer.ScenarioStateChangeRequested -= OnScenarioStateChangeRequested;
    }

    #endregion

    #region Scenario State Change

    private void OnScenarioStateChangeRequested(ScenarioStateChangeRequest stateChange)
    {
        if (stateChange == ScenarioStateChangeRequest.SCENARIO_LOAD_STARTED)
        {
            OnScenarioLoadStarted();
        }
    }

    #endregion

    #region Screen Fade


    private void OnScenarioLoadStarted()
    {
        // The load waits for the fade callback so scene loading begins behind a covered screen.
        EchoExplore.screen.Fade.FadeScreen(false, false, LoadScenarioScene);
    }

    private void LoadScenarioScene()
    {
        StartCoroutine(LoadScenarioSceneRoutine());
    }

    #endregion

    #region Scene Loading

    private IEnumerator LoadScenarioSceneRoutine()
    {
        // Give screen time to fade
        yield return new WaitForSeconds(LOAD_SCENE_DELAY);

        // Start the scenario scene loading
        _sceneLoadOperation = EchoExplore.LoadScenarioForOrganization();

        // The progress is not set to 1 after IsDone, so the last value shown may stay below 100%.
        while (!_sceneLoadOperation.IsDone)
        {
            // The overall progress is the mean of the two scene loads, e.g. 0.8 and 0.4 give 0.6,
            // shown as "60%".
            loadingProgress = (_sceneLoadOperation.ModelSceneLoadPercentage + _sceneLoadOperation.InteractableSceneLoadPercentage) * 0.5f;
            loadingProgressSize = (loadingProgress * 100f).ToString("0") + "%";
            yield return null;
        }
    }

    #endregion
}
