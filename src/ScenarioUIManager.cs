using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Echo.Scenario;

/// <summary>
/// Switches between the scenario tile list and the info panel for one selected scenario, and resets
/// the shared play mode whenever the list is shown again.
/// </summary>
public class ScenarioUIManager : MonoBehaviour
{
    [Header("Localization Strings")]
    [SerializeField] private LocalizedString scenarioPopupLobbyTitle;
    [SerializeField] private LocalizedString scenarioPopupLobbyText;
        
    [Header("Components")]
    public ScenarioTileList scenarioSelection;
    public GuideScenarioInteractablesList interactableSelection;
    public ScenarioInfoHolder scenarioInfoHolder;

    [HideInInspector]
    public bool hasSelectedScenario;

    public List<ScenarioEntry> scenarioList = new List<ScenarioEntry>();
    
    private ScenarioLoading scenarioLoading;
    private ScenarioPlayerControls scenarioPlayerControls;
    
    private void Start()
    {
       // The true argument also finds inactive children, which matters because SelectScenario
       // toggles these objects on and off.
       scenarioLoading = GetComponentInChildren<ScenarioLoading>(true);
       scenarioPlayerControls = GetComponentInChildren<ScenarioPlayerControls>(true);
    }
    
    public void BackToScenarioList()
    {
        // With nothing selected there is nothing to leave, so the list is shown without asking for
        // confirmation.
        if (!hasSelectedScenario)
        {
            ShowScenarioList();
            return;
        }
        
        var popup = GetComponentInParent<Echo.GuideMenuManager>().defaultPopup;

        if (popup != null)
        {
            popup.OpenWithLocalizedText(scenarioPopupLobbyTitle, scenarioPopupLobbyText, true);
            // The handler is added every time the popup opens, so it depends on the popup clearing
            // onButtonConfirm, or a later confirm would run the return once per earlier open.
            popup.onButtonConfirm += OnReturnToLobbyButtonPressed;
        }
        else
        {
            Debug.Log("Popup not found");
            // Without a popup the list is shown directly, and no return to the lobby scene is
            // requested.
            ShowScenarioList();
        }
    }
    
    public void ShowScenarioList()
    {
        hasSelectedScenario = false;

        scenarioSelection.gameObject.SetActive(true);
        scenarioSelection.FillScenarioList();
        
        scenarioInfoHolder.gameObject.SetActive(false);
        
        // Every return to the list puts the play mode back to GROUP, both in the session property
        // sent to others and in the local scenario player.
        var playMode = Echo.Scenario.ScenarioPlayMode.GROUP;
        Echo.Networking.GuidePUNSession.SetGuideProperty("ScenarioPlayMode", playMode);
        Echo.EchoGuide.scenarioPlaying.CurrentPlayMode = playMode;
    }

    public void SelectScenario(ScenarioEntry scenarioEntryData)
    {
        scenarioSelection.gameObject.SetActive(false);
        
        scenarioInfoHolder.gameObject.SetActive(true);
        scenarioInfoHolder.SetInfo(scenarioEntryData);

        // Loading is shown and player controls are hidden, so a newly selected scenario always
        // starts in its loading state.
        scenarioLoading.gameObject.SetActive(true); 
        scenarioPlayerControls.gameObject.SetActive(false);

        Echo.EchoGuide.scenarios.SetSelectedScenario(scenarioEntryData.data);
    }

    private void OnReturnToLobbyButtonPressed()
    {
        void OnReturnedToLobby()
        {
            ShowScenarioList();
            // The handler removes itself, so it runs once per confirm even if ReturnedToLobby
            // fires again later.
            Echo.EchoGuide.ReturnedToLobby -= OnReturnedToLobby;
        }

        // It subscribes before the return is requested, so an event raised during
        // ReturnToLobbyScene is not missed.
        Echo.EchoGuide.ReturnedToLobby += OnReturnedToLobby;
        
        Echo.EchoGuide.ReturnToLobbyScene();
    }

    public void UpdateScenarioList()
    {
        LoadModelAndScenarioThumbnails();
    }
    
    private void LoadModelAndScenarioThumbnails()
    {
        if (Echo.EchoGuide.interactables.loadedInteractables.Length > 0)
        {
            LoadThumbnailsForInteractables();
        }
        
        // The list is cleared even when no scenarios are loaded, so an empty load leaves an empty
        // list, not stale entries.
        scenarioList.Clear();
        if (Echo.EchoGuide.scenarios.loadedScenarios.Length > 0)
        {
            LoadThumbnailsForScenarioEntries();
        }
        
        ShowScenarioList();
    }

    private void LoadThumbnailsForInteractables()
    {
        var interactables = Echo.EchoGuide.interactables.loadedInteractables;
        
        if (interactables.Length == 0)
            return;
        
        interactableSelection.ClearCachedEntries();
        
        for (var i = 0; i < interactables.Length; i++)
        {
            var thumbnail = Echo.EchoGuide.images.GetTexture(interactables[i].interactableContent.imageFileName);
            interactableSelection.AddTileEntry(interactables[i], thumbnail);
        }
    }
    
    private void LoadThumbnailsForScenarioEntries()
    {
        var scenarioData = Echo.EchoGuide.scenarios.loadedScenarios;
        var models = Echo.EchoGuide.models.loadedModels;
        
        // This is a linear search on modelIdentifier; the first match wins.
        ModelData GetModelInfoForScenario(ScenarioData info)
        {
            for (int i = 0; i < models.Length; i++)
            {
                //The modelId of the Scenario is the same as the id of the Model.
                if (info.modelIdentifier == models[i].modelIdentifier)
                {
                    return models[i];
                }
            }
            // With no match this returns default(ModelData), so the reads of modelContent below
            // rely on that default being usable.
            return default(ModelData);
        }

        // Entries are built into a separate array and swapped in at the end, so scenarioList never
        // holds a half-built set.
        var newEntries = new ScenarioEntry[scenarioData.Length];

        for (var i = 0; i < scenarioData.Length; i++)
        {
            var model = GetModelInfoForScenario(scenarioData[i]);
            var thumbnail = Echo.EchoGuide.images.GetTexture(model.modelContent.imageFileName);

            newEntries[i] = new ScenarioEntry()
            {
                data = scenarioData[i],
                modelName = model.modelContent.title,
                thumbnail = thumbnail
            };
        }

        scenarioList.Clear();
        scenarioList.AddRange(newEntries);
    }
}
