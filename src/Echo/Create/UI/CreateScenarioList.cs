using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Scenario list for the concept, template and live filters, padded with empty rows to
    /// fullListCount and kept in the current sort order.
    /// </summary>
    public class CreateScenarioList : MonoBehaviour
    {
        [Header("Scenario Scrollview")]
        [SerializeField] private GameObject scenarioListEntryObject;
        [SerializeField] private GameObject emptyScenarioListEntryObject;
        [SerializeField] private int fullListCount = 12;
        [SerializeField] private ScrollRect scenarioScrollview;
        [SerializeField] private float _autoScrollTime = 0.25f;

        [Header("Add scenario")]
        [SerializeField] private GameObject _addScenarioButton;

        [Header("Scenario Manager")]
        [SerializeField] private ScenarioBrowserManager scenarioBrowserManager;
        
        List<ScenarioListEntry> scenarioListEntryObjectsList = new List<ScenarioListEntry>();
        List<EmptyScenarioListEntry> emptyScenarioListEntryObjectsList = new List<EmptyScenarioListEntry>();

        ScenarioListFilterTypes currentScenarioListfilterType;
        ScenarioListSortModes currentScenarioSortMode;
        
        private float scenarioListEntryHeight = 64;


        public void SelectListEntryUsingIdentifier(string scenarioIdentifier)
        {
            
            // Returns null when no row has this identifier, and the next line would then throw.
            ScenarioListEntry FindListEntry()
            {
                foreach (var entry in scenarioListEntryObjectsList)
                {
                    if (entry.scenarioEntryData.data.scenarioIdentifier == scenarioIdentifier)
                    {
                        return entry;
                    }
                }

                return null;
            }

            var entry = FindListEntry();
            entry.toggle.isOn = true;
            
            var newScrollValue = scenarioScrollview.viewport.localPosition;
            var entryPosition = entry.transform.localPosition;
            // Uses the viewport and entry local positions to pick a content offset, then tweens it
            // over _autoScrollTime seconds.
            var newVector2 = new Vector2(0, -(newScrollValue.y + entryPosition.y));
            LeanTween.moveLocal(scenarioScrollview.content.gameObject, newVector2, _autoScrollTime);
            
        }
    
        public void FillScenarioListByCurrentType()
        {
            Debug.Log("Filling scenario list");

            switch (currentScenarioListfilterType)
            {
                case ScenarioListFilterTypes.CONCEPT:
                    FilterScenarioListByConcept(true);
                    break;
                case ScenarioListFilterTypes.TEMPLATES:
                    FilterScenarioListByTemplate(true);
                    break;
                case ScenarioListFilterTypes.LIVE:
                    FilterScenarioListByLive(true);
                    break;
            }
        }

        /// <summary>
        /// Toggle handlers: only the turned on toggle acts. Deselecting first keeps the info panel
        /// from showing a scenario that is no longer listed.
        /// </summary>
        public void FilterScenarioListByConcept(bool selected)
        {
            if (!selected) return;
            currentScenarioListfilterType = ScenarioListFilterTypes.CONCEPT;
            
            scenarioBrowserManager.DeselectScenario();
            
            scenarioBrowserManager.scenarioInfo.ToggleButtonsByListFilterType(currentScenarioListfilterType);
            // New scenarios can only be added while concepts are shown.
            _addScenarioButton.SetActive(true);

            ClearScenarioList();
            
            List<ScenarioEntry> conceptEntriesAsList = new List<ScenarioEntry>();
            foreach (ScenarioEntry conceptEntry in scenarioBrowserManager.conceptScenarioEntryList)
            {
                conceptEntriesAsList.Add(conceptEntry);
            }
            
            CreateScenarioListEntries(conceptEntriesAsList);
        }

        public void FilterScenarioListByTemplate(bool selected)
        {
            if (!selected) return;
            currentScenarioListfilterType = ScenarioListFilterTypes.TEMPLATES;

            scenarioBrowserManager.DeselectScenario();
            scenarioBrowserManager.scenarioInfo.ToggleButtonsByListFilterType(currentScenarioListfilterType);
            _addScenarioButton.SetActive(false);
            
            ClearScenarioList();
            
            List<ScenarioEntry> templateEntriesAsList = new List<ScenarioEntry>();
            foreach (ScenarioEntry templateEntry in scenarioBrowserManager.templateScenarioEntryList)
            {
                templateEntriesAsList.Add(templateEntry);
            }
            
            CreateScenarioListEntries(templateEntriesAsList);
        }
        
        public void FilterScenarioListByLive(bool selected)
        {
            if (!selected) return;
            currentScenarioListfilterType = ScenarioListFilterTypes.LIVE;

            scenarioBrowserManager.DeselectScenario();
            scenarioBrowserManager.scenarioInfo.ToggleButtonsByListFilterType(currentScenarioListfilterType);
            _addScenarioButton.SetActive(false);
            
            ClearScenarioList();
            
            List<ScenarioEntry> liveEntriesAsList = new List<ScenarioEntry>();
            foreach (ScenarioEntry liveEntry in scenarioBrowserManager.liveScenarioEntryList)
            {
                liveEntriesAsList.Add(liveEntry);
            }
            
            CreateScenarioListEntries(liveEntriesAsList);
        }



        /// <summary>
        /// Re-applies the stored mode after the list is rebuilt; the default mode is whatever the
        /// enum's first value is.
        /// </summary>
        public void SortScenarioListByCurrentMode()
        {
            Debug.Log("Sorting scenario list");

            switch (currentScenarioSortMode)
            {
                case ScenarioListSortModes.TITLE:
                    SortScenarioListByTitle(true);
                    break;
                case ScenarioListSortModes.MODEL:
                    SortScenarioListByModel(true);
                    break;
                case ScenarioListSortModes.DATE:
                    SortScenarioListByDate(true);
                    break;
            }
            
        }

        public void SortScenarioListByTitle(bool selected)
        {
            if (!selected) return;
            currentScenarioSortMode = ScenarioListSortModes.TITLE;
            
            // Plain string CompareTo is culture sensitive and throws on a null title of a.
            scenarioListEntryObjectsList.Sort(delegate (ScenarioListEntry a, ScenarioListEntry b)
                { return a.scenarioEntryData.data.scenarioContent.meta.title.CompareTo
                    (b.scenarioEntryData.data.scenarioContent.meta.title); 
                }); 
            
            UpdateScenarioList();
        }

        public void SortScenarioListByModel(bool selected)
        {
            if (!selected) return;
            currentScenarioSortMode = ScenarioListSortModes.MODEL;
            
            // Sorts by model name, with title as the tie break for rows of the same model.
            scenarioListEntryObjectsList.Sort(delegate (ScenarioListEntry a, ScenarioListEntry b) {
                    var comparisonResult = a.scenarioEntryData.modelName.CompareTo(b.scenarioEntryData.modelName);
                    if (comparisonResult == 0)
                    {
                        return a.scenarioEntryData.data.scenarioContent.meta.title.CompareTo
                            (b.scenarioEntryData.data.scenarioContent.meta.title);
                    }

                    return comparisonResult;
            }); 
            
            UpdateScenarioList();
        }

        public void SortScenarioListByDate(bool selected)
        {
            if (!selected) return;
            currentScenarioSortMode = ScenarioListSortModes.DATE;
            
            // Newest first, since obj2 is compared against obj1. Dates must match "dd-MM-yyyy
            // HH:mm" exactly; one malformed date logs and rethrows out of Sort.
            scenarioListEntryObjectsList.Sort(delegate (ScenarioListEntry obj1, ScenarioListEntry obj2)
            {
                try
                {
                    DateTime date1 = DateTime.ParseExact(obj1.scenarioEntryData.date, "dd-MM-yyyy HH:mm", null);
                    return DateTime.Compare(DateTime.ParseExact(obj2.scenarioEntryData.date, "dd-MM-yyyy HH:mm", null), date1);

                }
                catch (FormatException e)
                {
                    Debug.LogError("Error parsing date string: " + e.Message);
                    throw;
                }
                }); 
            
            UpdateScenarioList();
        }

        private void CreateScenarioListEntries(List<ScenarioEntry> entries)
        {
            //Insert entries
            foreach (var entry in entries)
            {
                var scenarioEntry = Instantiate(scenarioListEntryObject, scenarioScrollview.content).GetComponent<ScenarioListEntry>();
                scenarioEntry.toggle.group = GetComponent<ToggleGroup>();
                scenarioEntry.SetEntryData(entry);
                scenarioEntry.SetEntryType(currentScenarioListfilterType);
                scenarioListEntryObjectsList.Add(scenarioEntry);
            }

            // Empty rows are instantiated after the real ones, so they stay at the bottom when
            // UpdateScenarioList reorders sibling indices 0 to n-1.
            CreateEmptyScenarioListEntries(entries.Count);

            
            // Sorting moves only real rows; the empty rows keep the indices after them.
            SortScenarioListByCurrentMode();
            
            CalculateScenarioListEntryHeight();
        }

        /// <summary>
        /// Real row count above fullListCount gives a negative difference and no empty rows.
        /// </summary>
        private void CreateEmptyScenarioListEntries(int scenarioListEntryCount)
        {
            var missingEntries = fullListCount - scenarioListEntryCount;
            //Insert empty entries
            for (var i = 0; i < missingEntries; i++)
            {
                var emptyScenarioEntry = Instantiate(emptyScenarioListEntryObject, scenarioScrollview.content).GetComponent<EmptyScenarioListEntry>();
                emptyScenarioEntry.SetStyleFromListIndex(scenarioListEntryCount, i);
                emptyScenarioListEntryObjectsList.Add(emptyScenarioEntry);
            }
        }
        
        private void UpdateScenarioList()
        {
            for (var i = 0; i < scenarioListEntryObjectsList.Count; i++)
            {
                scenarioListEntryObjectsList[i].transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Lists are cleared right away, while the objects are removed only at frame end by
        /// Destroy.
        /// </summary>
        private void ClearScenarioList()
        {
            scenarioListEntryObjectsList.Clear();
            emptyScenarioListEntryObjectsList.Clear();

            for (int i = 0; i < scenarioScrollview.content.childCount; i++)
            {
                Destroy(scenarioScrollview.content.GetChild(i).gameObject);
            }
        }

   
        
        /// <summary>
        /// Sizes every row so fullListCount rows fill the viewport: with height 800, spacing 8 and
        /// 12 rows, (800 - 88) / 12 is about 59.3.
        /// </summary>
        private void CalculateScenarioListEntryHeight()
        {
            var viewPortHeight = scenarioScrollview.GetComponent<RectTransform>().rect.height;
            var spacingHeight = (scenarioScrollview.content.GetComponent<VerticalLayoutGroup>()).spacing * (fullListCount-1);
            scenarioListEntryHeight = (viewPortHeight - spacingHeight) / fullListCount;
            
            foreach (ScenarioListEntry scenarioListEntry in scenarioListEntryObjectsList)
            {
                scenarioListEntry.SetEntryHeight(scenarioListEntryHeight);
            }

            foreach (EmptyScenarioListEntry emptyScenarioListEntry in emptyScenarioListEntryObjectsList)
            {
                emptyScenarioListEntry.SetEntryHeight(scenarioListEntryHeight);
            }
        }

        /// <summary>
        /// Unity calls this on resize, which keeps the row heights in step with the viewport.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            CalculateScenarioListEntryHeight();
        }

    }
}
