/*
 * Fills a scroll view with one InteractableTile per interactable of the selected scenario, then
 * hands each tile its live interactable component. On enable, the inherited _entries receive the
 * scenario's interactable data. A coroutine then rebuilds the tiles one per frame, pads leftover
 * height with an empty tile and links components. State changes from INITIALIZING_DEFAULT_VALUES
 * to STOPPED relink components, except while the rebuild runs, which
 * _creatingInteractableTileLayout guards. Entries are matched to interactables by
 * interactableIdentifier, and a missing entry throws.
 */
using System.Collections;
using System.Collections.Generic;
using Echo;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class that Displays a canvas UI scrollview that contains the Interactable Tiles for the currently selected scenario.
/// </summary>
public class GuideScenarioInteractablesList : ScenarioInteractablesList
{
    [Header("Interactables Scrollview")]
    [SerializeField] GameObject interactableTileObject;
    [SerializeField] GameObject emptyInteractableTileObject;
    [SerializeField] ScrollRect interactableScrollview;
    
    [Header("Scenario Manager")]
    [SerializeField] ScenarioUIManager scenarioUIManager;
    
    /// <summary>
    /// True for the length of CreateInteractableTilesRoutine, so state changes do not link
    /// components into a half-built tile list.
    /// </summary>
    bool _creatingInteractableTileLayout;
    
    void OnEnable()
    {
        // Removing before adding keeps at most one subscription of this handler.
        EchoGuide.scenarioPlaying.ScenarioStateChanged -= OnScenarioStateChanged;
        EchoGuide.scenarioPlaying.ScenarioStateChanged += OnScenarioStateChanged;
        
        // Tiles are rebuilt from the currently selected scenario every time the component is
        // enabled.
        var interactableListForScenario = EchoGuide.scenarios.SelectedScenario.scenarioContent.interactables;
        SetupInteractableTiles(interactableListForScenario);
    }

    void OnDisable()
    {
        EchoGuide.scenarioPlaying.ScenarioStateChanged -= OnScenarioStateChanged;
    }

    void OnScenarioStateChanged(ScenarioState newState)
    {
        // Ignored while disabled or while tiles are being rebuilt, since the rebuild routine links
        // components itself when it finishes.
        if(!enabled) return;
        
        if(_creatingInteractableTileLayout) return;

        // This check depends on the enum order: only states from INITIALIZING_DEFAULT_VALUES to
        // STOPPED, inclusive, get through.
        if (newState < ScenarioState.INITIALIZING_DEFAULT_VALUES || 
            newState > ScenarioState.STOPPED) return;
        
        var interactableListForScenario = EchoGuide.scenarios.SelectedScenario.scenarioContent.interactables;
        SetInteractableComponentReferencesForEntries(interactableListForScenario);
    }

    void SetInteractableComponentReferencesForEntries(List<InteractableData> interactableListForScenario)
    {
        // Component references can only be found once the scenario has reached
        // INITIALIZING_DEFAULT_VALUES.
        if (EchoGuide.scenarioPlaying.CurrentState < ScenarioState.INITIALIZING_DEFAULT_VALUES) return;

        if (interactableListForScenario == null || interactableListForScenario.Count == 0) return;
        
        // Each interactable is matched to an active tile by identifier; tiles with no match, or
        // whose entry yields no component, keep their current data.
        var interactableComponents = EchoGuide.scenarioPlaying.ScenarioInteractableComponents;
        var activeTiles = interactableScrollview.content.GetComponentsInChildren<InteractableTile>();
        
        foreach (var interactableData in interactableListForScenario)
        {
            var foundTile = FindTileByIdentifier(activeTiles, interactableData.interactableIdentifier);
            if(foundTile == null) continue;
            
            // The lookup uses the tile entry's scenarioData, which
            // UpdateTileEntryDataWithInteractableList set from the same list.
            if(!InteractableUtility.GetInteractableComponentUsingData(
                foundTile.Entry.scenarioData, interactableComponents, out var interactableComponent))
                continue;
            
            foundTile.SetInteractableData(interactableData, interactableComponent);
        }
    }
    
    void SetupInteractableTiles(List<InteractableData> interactableListForScenario)
    {
        // A null or empty list only clears old tiles, so no coroutine or padding tile is created.
        if (interactableListForScenario == null || interactableListForScenario.Count == 0)
        {
            DestroyExistingInteractableTiles();
            return;
        }
        
        // Entry data is updated synchronously first, so a missing entry throws here before any
        // tile is destroyed or created.
        UpdateTileEntryDataWithInteractableList(interactableListForScenario);
        StartCoroutine(CreateInteractableTilesRoutine(interactableListForScenario));
    }
    
    /// <summary>
    /// Copies each interactable's data into the entry with the same identifier; the first
    /// interactable without an entry throws InvalidOperationException naming its title, after
    /// earlier entries were already updated.
    /// </summary>
    void UpdateTileEntryDataWithInteractableList(List<InteractableData> interactableListForScenario)
    {
        foreach (var interactableData in interactableListForScenario)
        {
            var currentInteractableData = interactableData;
            var entryBasedOnInteractable =
                FindEntryByIdentifier(_entries, currentInteractableData.interactableIdentifier);
            
            if (entryBasedOnInteractable == null)
                throw new System.InvalidOperationException("failed to find entry for " + 
                                                           currentInteractableData.interactableContent.title + ".");
            
            entryBasedOnInteractable.scenarioData = currentInteractableData;
        }
    }
    
    IEnumerator CreateInteractableTilesRoutine(List<InteractableData> interactableListForScenario)
    {
        _creatingInteractableTileLayout = true;
        
        // Destroy is deferred by Unity, so the old tiles disappear after the current frame rather
        // than immediately.
        DestroyExistingInteractableTiles();
        
        foreach (var interactableData in interactableListForScenario)
        {
            var currentInteractableData = interactableData;
            var entryBasedOnInteractable =
                FindEntryByIdentifier(_entries, currentInteractableData.interactableIdentifier);
            
            if (entryBasedOnInteractable == null)
                throw new System.InvalidOperationException("failed to find entry for " + 
                                                           currentInteractableData.interactableContent.title + ".");

            var interactableTile = 
                Instantiate(interactableTileObject, interactableScrollview.content);
            interactableTile.GetComponent<InteractableTile>().SetTileData(entryBasedOnInteractable);
            
            // One tile is created per frame, waiting for the end of each frame before the next.
            yield return new WaitForEndOfFrame();
        }
        
        // Padding and component linking wait until all tiles exist.
        FillEmptyTiles(interactableListForScenario.Count);
        SetInteractableComponentReferencesForEntries(interactableListForScenario);
        
        _creatingInteractableTileLayout = false;
    }
    
    void FillEmptyTiles(int interactableCount)
    {
        var content = interactableScrollview.content;
        var parent = interactableScrollview.GetComponent<RectTransform>();
        
        // A content height of 1 or less counts as not yet laid out and the scroll view's own
        // height is used, which gives zero free space.
        var scrollHeight = content.rect.height > 1f ? content.rect.height : parent.rect.height;
        // Example: an 800-unit viewport holding 500 units of tiles leaves 300, and with spacing 10
        // the empty tile is 290 high; overflowing content gives negative free space and no empty
        // tile.
        var freeSpace = parent.rect.height - scrollHeight;

        if (freeSpace < 0) return;
        
        var elementSpacing = content.GetComponent<VerticalLayoutGroup>().spacing;
        
        var emptySpace = freeSpace - elementSpacing;
        
        var emptyTile = Instantiate(emptyInteractableTileObject, interactableScrollview.content);
        emptyTile.GetComponent<LayoutElement>().preferredHeight = emptySpace;
        // Styled from the tile count, which is the index the empty tile takes after the real
        // tiles.
        emptyTile.GetComponent<EmptyInteractableTile>().SetStyleFromListIndex(interactableCount);
    }

    void DestroyExistingInteractableTiles()
    {
        var content = interactableScrollview.content;
        
        // Forward iteration works because Destroy is deferred, so childCount and child indices do
        // not change during the loop.
        for (var i = 0; i < content.childCount; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }
}
