using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Shows one tile per wizard model entry, padded with placeholder tiles up to _fullListCount.
    /// </summary>
    public class AddScenarioModelPage : MonoBehaviour
    {
        [SerializeField]
        private int _fullListCount = 8;

        [Header("Scenario Scrollview")]

        [SerializeField]
        private GameObject _modelTileObject;
        [SerializeField]
        private GameObject _emptyModelTileObject;
        [SerializeField]
        private Texture2D _modelDefaultThumbnail;
        [SerializeField]
        private ScrollRect _modelScrollview;

        [Header("Add Scenario Wizard")]
        [SerializeField]
        private AddScenarioWizard _wizard;

        public void FillModelList()
        {
            // Old tiles are cleared first so repeated calls do not stack tiles.
            ClearModelList();

            List<ModelEntry> modelEntryList = new List<ModelEntry>();
            foreach (ModelEntry entry in _wizard.modelEntries)
            {
                modelEntryList.Add(entry);
            }

            CreateModelTiles(modelEntryList);
        }

        private void CreateModelTiles(List<ModelEntry> entries)
        {
            foreach (ModelEntry entry in entries)
            {
                GameObject tileObject = Instantiate(_modelTileObject, _modelScrollview.content);
                _modelTileObjectsList.Add(tileObject);
                // This writes the default onto the entry itself, so the wizard's entry keeps it
                // afterwards.
                if (entry.thumbnail == null) entry.thumbnail = _modelDefaultThumbnail; // Set missing thumbnails to default thumbnail
                tileObject.GetComponent<CreateModelTile>().SetTileData(entry);
                // All tiles share this object's ToggleGroup, so selecting one model clears the
                // others.
                tileObject.GetComponent<CreateModelTile>().modelToggle.group = GetComponent<ToggleGroup>();
            }
            // With 8 slots and 3 entries this adds 5 placeholders; with 8 or more entries it adds
            // none.
            for (int i = 0; i < _fullListCount - entries.Count; i++)
            {
                GameObject tileObject = Instantiate(_emptyModelTileObject, _modelScrollview.content);
                _emptyModelTileObjectsList.Add(tileObject);
                // Each placeholder gets the real entry count and its own position among
                // placeholders.
                tileObject.GetComponent<EmptyModelTile>().SetStyleFromListIndex(entries.Count, i);
            }
        }

        private void ClearModelList()
        {
            _modelTileObjectsList.Clear();
            _emptyModelTileObjectsList.Clear();

            for (int i = 0; i < _modelScrollview.content.childCount; i++)
            {
                // Destroy takes effect at frame end, so the child count stays fixed during this
                // loop.
                Destroy(_modelScrollview.content.GetChild(i).gameObject);
            }
        }

        private List<GameObject> _modelTileObjectsList = new List<GameObject>();
        private List<GameObject> _emptyModelTileObjectsList = new List<GameObject>();
    }
}
