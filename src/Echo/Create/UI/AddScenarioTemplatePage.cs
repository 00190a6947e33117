/*
 * Shows the template list of the add-scenario wizard. Each enable destroys the scroll view's rows
 * and creates one toggle row per template held by the scenario browser manager. It then pads the
 * list with placeholder rows up to fullListCount. The real rows are sorted by the remembered sort
 * mode and reordered as siblings, and every row gets a height that makes fullListCount rows fill
 * the view. Selecting a row passes its scenario identifier to the wizard as the chosen template,
 * while the separate no-template row holds the shared empty template entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class AddScenarioTemplatePage : MonoBehaviour, IScenarioListEntryManager
    {
        [Header("Scenario Scrollview")]
        [SerializeField] private GameObject scenarioListEntryObject;
        [SerializeField] private GameObject emptyScenarioListEntryObject;
        [SerializeField] private ScrollRect scenarioScrollview;
        /// <summary>
        /// Number of rows, real plus placeholder, that the view is sized for; it drives both the
        /// padding count and the row height.
        /// </summary>
        [SerializeField] private int fullListCount = 12;

        [Header("No template list entry")]
        [SerializeField] private ScenarioListEntry _noTemplateListEntry;

        [Header("Manager references")]
        [SerializeField] ScenarioBrowserManager _scenarioBrowserManager;
        [SerializeField] AddScenarioWizard _wizard;

        private readonly List<ScenarioListEntry> _templateListEntryObjectsList = new List<ScenarioListEntry>();
        private readonly List<EmptyScenarioListEntry> _emptyTemplateListEntryObjectsList = new List<EmptyScenarioListEntry>();

        /// <summary>
        /// Starting value only; CalculateScenarioListEntryHeight overwrites it.
        /// </summary>
        private float _templateListEntryHeight = 64f;

        /// <summary>
        /// Kept across enables, so a refilled list is sorted the way the user last chose.
        /// </summary>
        private ScenarioListSortModes _currentTemplateSortMode = default;

        private void OnEnable()
        {
            InitializeNoTemplateListEntry();
            FillTemplateList();
        }

        private void FillTemplateList()
        {
            // Clearing first stops rows from an earlier enable from doubling up with the new ones.
            ClearScenarioList();

            List<ScenarioEntry> templateEntries = new List<ScenarioEntry>();
            foreach(ScenarioEntry templateEntry in _scenarioBrowserManager.templateScenarioEntryList)
            {
                templateEntries.Add(templateEntry);
            }
            CreateScenarioListEntries(templateEntries);
        }

        private void InitializeNoTemplateListEntry()
        {
            _noTemplateListEntry.SetEntryData(ScenarioEntry.EmptyTemplateEntry);
            _noTemplateListEntry.SetEntryType(ScenarioListFilterTypes.TEMPLATES);
        }

        private void CreateScenarioListEntries(List<ScenarioEntry> entries)
        {
            foreach (ScenarioEntry entry in entries)
            {
                var item = Instantiate(scenarioListEntryObject, scenarioScrollview.content).GetComponent<ScenarioListEntry>();
                // All rows share this object's ToggleGroup, so turning one template on turns the
                // others off.
                item.toggle.group = GetComponent<ToggleGroup>();
                item.SetEntryData(entry);
                item.SetEntryType(ScenarioListFilterTypes.TEMPLATES);

                _templateListEntryObjectsList.Add(item);
            }
            // Padding is counted from the template count. For example, 5 templates with
            // fullListCount 12 gives 7 placeholder rows, and 12 or more templates gives none.
            CreateEmptyScenarioListEntries(entries.Count);

            // Sorting runs after the placeholders exist. UpdateScenarioList then moves the n real
            // rows to sibling positions 0 to n-1, which leaves the placeholders below them.
            SortScenarioListByCurrentMode();

            CalculateScenarioListEntryHeight();
        }

        private void CreateEmptyScenarioListEntries(int scenarioListEntryCount)
        {
            for(int i = 0; i < (fullListCount - scenarioListEntryCount); i++)
            {
                var emptyListEntry = Instantiate(emptyScenarioListEntryObject, scenarioScrollview.content).GetComponent<EmptyScenarioListEntry>();
                emptyListEntry.SetStyleFromListIndex(scenarioListEntryCount, i);

                _emptyTemplateListEntryObjectsList.Add(emptyListEntry);
            }
        }

        private void ClearScenarioList()
        {
            _templateListEntryObjectsList.Clear();
            _emptyTemplateListEntryObjectsList.Clear();

            // Unity defers Destroy to the end of the frame, so childCount stays steady while this
            // loop walks the indices.
            for (int i = 0; i < scenarioScrollview.content.childCount; i++)
            {
                Destroy(scenarioScrollview.content.GetChild(i).gameObject);
            }
        }

        public void SortScenarioListByCurrentMode()
        {
            Debug.Log("Sorting scenario list");
            // Each branch passes true because the sort methods return early on false.
            switch(_currentTemplateSortMode)
            {
                case ScenarioListSortModes.TITLE:
                    SortScenarioListByTitle(true);
                    break;

                case ScenarioListSortModes.DATE:
                    SortScenarioListByDate(true);
                    break;

                case ScenarioListSortModes.MODEL:
                    SortScenarioListByModel(true);
                    break;
            }
        }

        public void SortScenarioListByTitle(bool selected)
        {
            // A false value is ignored, so only a selection changes the sort mode; each sort
            // method stores its mode before sorting.
            if (!selected) return;

            _currentTemplateSortMode = ScenarioListSortModes.TITLE;
            _templateListEntryObjectsList.Sort((a, b) =>
            {
                return a.scenarioEntryData.data.scenarioContent.meta.title.CompareTo(b.scenarioEntryData.data.scenarioContent.meta.title);
            });
            UpdateScenarioList();
        }

        public void SortScenarioListByModel(bool selected)
        {
            if (!selected) return;

            _currentTemplateSortMode = ScenarioListSortModes.MODEL;
            _templateListEntryObjectsList.Sort((a, b) =>
            {
                // Sorts by model name, with the title breaking ties between templates of the same
                // model.
                int modelCompare = a.scenarioEntryData.modelName.CompareTo(b.scenarioEntryData.modelName);
                if(modelCompare == 0)
                {
                    return a.scenarioEntryData.data.scenarioContent.meta.title.CompareTo(b.scenarioEntryData.data.scenarioContent.meta.title);
                }
                return modelCompare;
            });
            UpdateScenarioList();
        }

        public void SortScenarioListByDate(bool selected)
        {
            if (!selected) return;

            _currentTemplateSortMode = ScenarioListSortModes.DATE;
            _templateListEntryObjectsList.Sort((obj1, obj2) =>
            {
                try
                {
                    // Dates must match "dd-MM-yyyy HH:mm" exactly and are read with the current
                    // culture, since the provider is null.
                    System.DateTime date1 = System.DateTime.ParseExact(obj1.scenarioEntryData.date, "dd-MM-yyyy HH:mm", null);
                    System.DateTime date2 = System.DateTime.ParseExact(obj2.scenarioEntryData.date, "dd-MM-yyyy HH:mm", null);

                    return System.DateTime.Compare(date1, date2);
                }
                catch (System.FormatException ex)
                {
                    Debug.LogError("Error parsing date string: " + ex.Message);
                    // The rethrown error leaves Sort, so UpdateScenarioList is not reached and the
                    // rows keep their old sibling order.
                    throw;
                }
            });
            UpdateScenarioList();
        }

        private void UpdateScenarioList()
        {
            for (int i = 0; i < _templateListEntryObjectsList.Count; i++)
            {
                // Sibling order drives the layout, so this step is what makes the sorted order
                // visible.
                _templateListEntryObjectsList[i].transform.SetSiblingIndex(i);
            }
        }

        private void CalculateScenarioListEntryHeight()
        {
            RectTransform rectTransform = scenarioScrollview.GetComponent<RectTransform>();
            float rectHeight = rectTransform.rect.height;
            // Spacing only falls between rows, hence fullListCount - 1 gaps.
            float layoutGroupHeight = (scenarioScrollview.content.GetComponent<VerticalLayoutGroup>().spacing) * (fullListCount - 1);

            // Example: an 800-high view with spacing 4 and 12 rows gives gaps totalling 44 and a
            // row height of (800 - 44) / 12 = 63.
            _templateListEntryHeight = (rectHeight - layoutGroupHeight) / fullListCount;

            foreach (ScenarioListEntry listEntry in _templateListEntryObjectsList)
            {
                listEntry.SetEntryHeight(_templateListEntryHeight);
            }

            foreach (EmptyScenarioListEntry Entry in _emptyTemplateListEntryObjectsList)
            {
                Entry.SetEntryHeight(_templateListEntryHeight);
            }
        }

        /// <summary>
        /// Unity calls this when the RectTransform's size changes, so row heights follow a resized
        /// view.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            CalculateScenarioListEntryHeight();
        }

        public void SelectScenario(ScenarioEntry scenarioEntryData)
        {
            // Only the identifier reaches the wizard; AddScenarioDescriptionPage later looks it up
            // in the browser manager's template list.
            string templateIdentifier = scenarioEntryData.data.scenarioIdentifier;
            _wizard.UpdateScenarioTemplate(templateIdentifier);
        }

        public void DeselectScenario()
        {
            // Do nothing
        }

        public void DuplicateScenario()
        {
            // Do nothing
        }

        public void DeleteScenario()
        {
            // Do nothing
        }
    }
}
