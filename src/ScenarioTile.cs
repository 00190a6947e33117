using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Defines the information that is visible on a scenario tile (the ones on the preselect).
/// </summary>
public class ScenarioTile : MonoBehaviour
{
    [Header("Tile Components")]
    public TMP_Text scenarioTitle;
    public TMP_Text scenarioModel;
    public RawImage scenarioThumbnail;

    [Header("Scenario Data")] 
    [SerializeField] private ScenarioEntry scenarioEntryData;
    
    private ScenarioUIManager scenarioUIManager;

    /// <summary>
    /// Get the ScenarioUIManager.
    /// </summary>
    private void OnEnable()
    {
        // Looked up on each enable, so a tile moved under another manager uses that manager.
        scenarioUIManager = GetComponentInParent<ScenarioUIManager>();
    }
    
    /// <summary>
    /// Sets the title, modelname and thumbnail for the scenario tile.
    /// </summary>
    public void SetTileData(ScenarioEntry entryData)
    {
        scenarioEntryData = entryData;
        
        // An empty or null title shows a fixed placeholder so the tile never appears blank.
        scenarioTitle.text = string.IsNullOrEmpty(scenarioEntryData.data.scenarioContent.meta.title) ? "<MISSING NAME>" : scenarioEntryData.data.scenarioContent.meta.title;
        scenarioModel.text = scenarioEntryData.modelName;
        scenarioThumbnail.texture = scenarioEntryData.thumbnail;
    }
    
    /// <summary>
    /// Sets the height of the scenario tile.
    /// </summary>
    public void SetTileSize(float height)
    {
        // Requires a LayoutElement on the tile; the layout group then applies the height.
        GetComponent<LayoutElement>().preferredHeight = height;
    }
    
    /// <summary>
    /// Selects a scenario, by calling a function on the ScenarioUIManager. The input button is set on this object in Unity.
    /// </summary>
    public void SelectScenario()
    {
        scenarioUIManager.SelectScenario(scenarioEntryData);
    }
} // End of Class ScenarioTile
