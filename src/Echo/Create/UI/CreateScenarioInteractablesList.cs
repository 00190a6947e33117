using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using Echo.Scenario;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Shows the displayed scenario's interactables as tiles, padded with empty tiles up to
    /// fullListCount.
    /// </summary>
    public class CreateScenarioInteractablesList : ScenarioInteractablesList
    {
        [Header("Interactables Scrollview")]
        [SerializeField] private GameObject _interactableTileObject;
        [SerializeField] private GameObject _emptyInteractableTileObject;
        [SerializeField] private ScrollRect _interactableScrollview;

        [SerializeField] private int fullListCount = 7;

        List<InteractableData> interactableListForScenario = new();

        private void OnEnable()
        {
            // Needs an ICreateScenarioDisplay parent with DisplayedEntry already set, or this
            // throws when enabled.
            var display = GetComponentInParent<ICreateScenarioDisplay>();
            interactableListForScenario = display.DisplayedEntry.data.scenarioContent.interactables;
            SetupInteractableTiles(interactableListForScenario);
        }

        private void SetupInteractableTiles(List<InteractableData> interactableListForScenario)
        {
            if (interactableListForScenario == null || interactableListForScenario.Count == 0)
            {
                DestroyExistingInteractableTiles();
                FillEmptyTiles();
                return;
            }

            // Both passes throw if an interactable has no matching entry in _entries, so a
            // scenario that names an unknown identifier shows no tiles.
            UpdateTileEntryDataWithInteractableList(interactableListForScenario);

            
            // Tiles are built across frames, one per frame, so the list fills in gradually.
            StartCoroutine(CreateInteractableTilesRoutine(interactableListForScenario));
        }

        private void UpdateTileEntryDataWithInteractableList(List<InteractableData> interactableListForScenario)
        {
            foreach (var interactableData in interactableListForScenario)
            {
                var entry = FindEntryByIdentifier(_entries, interactableData.interactableIdentifier);

                if (entry == null)
                {
                    throw new InvalidOperationException($"failed to find entry for {interactableData.interactableContent.title}.");
                }

                entry.scenarioData = interactableData;
            }
        }

        private IEnumerator CreateInteractableTilesRoutine(List<InteractableData> interactableListForScenario)
        {
            DestroyExistingInteractableTiles();

            foreach (var interactableData in interactableListForScenario)
            {
                var entry = FindEntryByIdentifier(_entries, interactableData.interactableIdentifier);

                if (entry == null)
                {
                    throw new InvalidOperationException($"failed to find entry for {interactableData.interactableContent.title}.");
                }
                
                var newTile = Instantiate(_interactableTileObject, _interactableScrollview.content);
                var newTileEntry = newTile.GetComponent<InteractableTile>();
                newTileEntry.SetTileData(entry);

                // Waiting a frame per tile spreads instantiation cost; 7 interactables take about
                // 7 frames.
                yield return new WaitForEndOfFrame();

            }
                        
            FillEmptyTiles();

        }

        private void FillEmptyTiles()
        {
            // With 3 interactables and fullListCount 7, 4 empty tiles are added; with more than 7
            // none are added.
            var interactableCount = interactableListForScenario?.Count ?? 0;
            //Insert empty entries
            var missingEntries = fullListCount - interactableCount;
            for (int i = 0; i < (missingEntries); i++)
            {
                var newTile = Instantiate(_emptyInteractableTileObject, _interactableScrollview.content);
                var newEmptyTileEntry = newTile.GetComponent<EmptyInteractableTile>();
                newEmptyTileEntry.SetStyleFromListIndex(interactableCount, i);

            }
        }

        /// <summary>
        /// Destroy takes effect at frame end, so the child count and indices stay stable during
        /// this loop.
        /// </summary>
        private void DestroyExistingInteractableTiles()
        {
            for (int i = 0; i < _interactableScrollview.content.childCount; i++)
            {
                Destroy(_interactableScrollview.content.GetChild(i).gameObject);
            }
        }
    }
}
