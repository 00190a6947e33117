using Echo;
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Holds the information of the selected scenario.
/// </summary>
public class ScenarioInfoHolder : MonoBehaviour
{
    [Header("Buttons")]
    public Button backButton;
    
    [Header("Pages")]
    [SerializeField] private GameObject _scenarioSummaryPage;
    [SerializeField] private GameObject _scenarioInteractablesPage;

    [Header("Tabs")] 
    [SerializeField] private Toggle _scenarioSummaryToggle;
    [SerializeField] private Toggle _scenarioInteractablesToggle;

    [Header("Summary Elements")]
    [SerializeField] private TMP_Text _scenarioSummaryTitle;
    [SerializeField] private Toggle _scenarioSummaryPlayerCounter;
    [SerializeField] private TMP_Text _scenarioSummaryModelTitle;

    [Header("Model Elements")]
    [SerializeField] private RawImage _scenarioModelThumbnail;

    [Header("Description Elements")]
    [SerializeField] private TMP_Text _scenarioDescription;
    [SerializeField] private LocalizedString _scenarioNoDescription;

    private ScenarioEntry _scenarioInfo;

    /// <summary>
    /// Sets the toggle to the first tab and resets its value.
    /// </summary>
    private void OnEnable()
    {
        // Turning the summary toggle on drives ShowScenarioSummary, so every reopen starts on the
        // summary page.
        _scenarioSummaryToggle.isOn = true;
    }

    /// <summary>
    /// Set the scenario info for the selected scenario.
    /// </summary>
    /// <param name="scenarioEntry">The scenario entry of the selected scenario.</param>
    public void SetInfo(ScenarioEntry scenarioEntry)
    {
        _scenarioInfo = scenarioEntry;
        ScenarioContent content = _scenarioInfo.data.scenarioContent;

        //Set the values of all variables shown in the scenario selection menu.
        _scenarioSummaryTitle.text = content.meta.title;
        _scenarioSummaryModelTitle.text = _scenarioInfo.modelName;
        // The toggle is used only as an on/off indicator: on means more than one player, so one or
        // zero players show as off.
        _scenarioSummaryPlayerCounter.isOn = content.players > 1;
        // The raw description is set first and then replaced by the localized fallback only when
        // it is empty. A null description is not caught by the empty-string check.
        _scenarioDescription.text = content.meta.description;
        if (content.meta.description == "")
        {
            LocalizationUtility.SetLocalizedString(_scenarioDescription, _scenarioNoDescription);
        }
        
        _scenarioModelThumbnail.texture = scenarioEntry.thumbnail;
    }

    /// <summary>
    /// Shows the summary page on the right side of the UI
    /// </summary>
    /// <param name="enabled">The boolean of the summary toggle</param>
    public void ShowScenarioSummary(bool enabled)
    {
        // Both tab toggles call in when switched off as well; ignoring the off call keeps the page
        // chosen by the toggle that turned on.
        if (!enabled)
        {
            return;
        }

        _scenarioSummaryPage.SetActive(true);
        _scenarioInteractablesPage.SetActive(false);
    }

    /// <summary>
    /// Shows the interactables page on the right side of the UI.
    /// </summary>
    /// <param name="enabled">The boolean of the interactables toggle.</param>
    public void ShowScenarioInteractables(bool enabled)
    {
        if (!enabled)
        {
            return;
        }
        
        _scenarioSummaryPage.SetActive(false);
        _scenarioInteractablesPage.SetActive(true);
    }
} // End of Class ScenarioInfoHolder
