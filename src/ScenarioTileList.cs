using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Defines how the scenario tiles should look like. It uses a list of empty tiles to
/// fill up the scroll menu. Tiles are sized relative to the screen size. But can be overriden
/// by defining the fullListCount which defines how many tiles can fit at once.
/// </summary>
public class ScenarioTileList : MonoBehaviour
{
    [Header("Scenario Scrollview")]
    [SerializeField] private GameObject scenarioTileObject;
    [SerializeField] private GameObject emptyScenarioTileObject;
    [SerializeField] private Texture2D scenarioDefaultThumbnail;
    [SerializeField] private ScrollRect scenarioScrollview;
    
    [Header("Scenario Manager")]
    [SerializeField] private ScenarioUIManager scenarioUIManager;

    [SerializeField] private int fullListCount = 6;
    
    private List<GameObject> scenarioTileObjectsList = new();
    private List<GameObject> emptyScenarioTileObjectsList = new();
    
    private float scenarioTileSize = 136;

    public void FillScenarioList()
    {
        ClearScenarioList();
        
        List<ScenarioEntry> scenarioTiles = new ();

        //Fills the scenario list with all available scenarios.
        foreach (ScenarioEntry entry in scenarioUIManager.scenarioList)
        {
            scenarioTiles.Add(entry);
        }
        
        CreateScenarioTiles(scenarioTiles);
    }

    /// <summary>
    /// Creates the scenario tiles in the scroll menu.
    /// </summary>
    private void CreateScenarioTiles(List<ScenarioEntry> entries)
    {
        foreach (ScenarioEntry entry in entries)
        {
            GameObject tile = Instantiate(scenarioTileObject, scenarioScrollview.content);
            scenarioTileObjectsList.Add(tile);

            //Sets a default thumbnail to prevent 'no thumbnail' problems.
            if (entry.thumbnail == null)
            {
                // This writes the default into the shared entry, so later views of the same entry
                // also show the default thumbnail.
                entry.thumbnail = scenarioDefaultThumbnail;
            }

            tile.GetComponent<ScenarioTile>().SetTileData(entry);
        }

        //Fill remaining amount
        for (int i = 0; i < fullListCount - entries.Count; i++)
        {
            GameObject tile = Instantiate(emptyScenarioTileObject, scenarioScrollview.content);
            emptyScenarioTileObjectsList.Add(tile);
            
            tile.GetComponent<EmptyScenarioTile>().SetStyleFromListIndex(entries.Count, i);
        }

        CalculateScenarioTileSize();
    }

    private void ClearScenarioList()
    {
        scenarioTileObjectsList.Clear();
        emptyScenarioTileObjectsList.Clear();
        // Destroy is deferred to the end of the frame, so old children still count in the layout
        // this frame. The new tiles are added alongside them until then.
        for (int i = 0; i < scenarioScrollview.content.childCount; i++)
        {
            Destroy(scenarioScrollview.content.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Calculates the scenario tile size based on the available height.
    /// </summary>
    private void CalculateScenarioTileSize()
    {
        float availableScreenSize = scenarioScrollview.GetComponent<RectTransform>().rect.height;
        float spacingSize = scenarioScrollview.content.GetComponent<VerticalLayoutGroup>().spacing * (fullListCount - 1);

        // Divides the viewport evenly among fullListCount tiles after the gaps. For example, a
        // height of 900, spacing 12 and 6 tiles gives (900 - 60) / 6 = 140 per tile.
        scenarioTileSize = ((availableScreenSize - spacingSize) / fullListCount);

        foreach (GameObject tile in scenarioTileObjectsList)
        {
            tile.GetComponent<ScenarioTile>().SetTileSize(scenarioTileSize);
        }
        foreach (GameObject tile in emptyScenarioTileObjectsList)
        {
            tile.GetComponent<EmptyScenarioTile>().SetTileSize(scenarioTileSize);
        }
    }

    /// <summary>
    /// Updates the tiles size if the screen dimensions have changed
    /// </summary>
    void OnRectTransformDimensionsChange()
    {
        // This can fire often, including before the lists are filled; with empty lists only the
        // size is recomputed.
        Debug.Log("Screensize changed, adjusting tiles");
        CalculateScenarioTileSize();
    }
} // End of Class ScenarioTileList
