using Echo.Create.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One selectable model tile in the scenario wizard; toggling it on sends its model identifier to
/// the wizard.
/// </summary>
public class CreateModelTile : MonoBehaviour {
    [Header("Tile Components")] public TMP_Text modelTitle;
    public RawImage modelThumbnail;
    public Toggle modelToggle;
    
    [Header("Model Data")] [SerializeField]
    ModelEntry _modelEntryData;

    AddScenarioWizard _wizard;

    private void OnEnable() {
        // Looked up on enable, so the tile must sit under an AddScenarioWizard before it is
        // enabled.
        _wizard = GetComponentInParent<AddScenarioWizard>();
    }

    public void SetTileData(ModelEntry entryData) {
        _modelEntryData = entryData;
        modelTitle.text = _modelEntryData.data.modelContent.title;
        modelThumbnail.texture = _modelEntryData.thumbnail;
    }
    
    public void SetTileSize(float height) {
        GetComponent<LayoutElement>().preferredHeight = height;
    }

    public void SelectModel(bool selected) {
        // Toggle groups also call this with false for the tile being deselected; only the newly
        // selected tile updates the wizard.
        if (!selected) return;
        _wizard.UpdateScenarioModel(_modelEntryData.data.modelIdentifier);
    }
}
