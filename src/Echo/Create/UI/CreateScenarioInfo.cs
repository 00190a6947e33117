/*
 * Shows one scenario entry's summary and interactables pages in a panel, and reports title and
 * description edits as events instead of writing them to the entry. SetInfo fills the fields from
 * DisplayedEntry and returns to the summary tab. The Save methods send the field text to the two
 * events, and the Restore methods reload the entry's stored meta. ToggleButtonsByListFilterType
 * picks the visible button group and whether editing is offered. Save and Restore read
 * DisplayedEntry, so SetInfo must run before them.
 */
using System;
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class CreateScenarioInfo : MonoBehaviour, ICreateScenarioDisplay
    {
        public ScenarioEntry DisplayedEntry { get; private set; }

        public event Action<string> ScenarioTitleEdited;
        public event Action<string> ScenarioDescriptionEdited;

        [Header("Pages")]
        [SerializeField] private GameObject _scenarioSummaryPage;
        public CreateScenarioInteractablesList scenarioInteractablesList;

        [Header("Tabs")]
        [SerializeField] private Toggle _scenarioSummaryToggle;
        [SerializeField] private Toggle _scenarioInteractablesToggle;

        [Header("Summary Elements")]
        [SerializeField] private TMP_InputField _scenarioTitleText;
        [SerializeField] private TMP_Text _modelTitleText;
        [SerializeField] private RawImage _modelThumbnailImage;
        [SerializeField] private TMP_InputField _descriptionText;

        [Header("Buttons")]        
        [SerializeField] private GameObject _conceptButtons;
        [SerializeField] private GameObject _templateButtons;
        [SerializeField] private GameObject _liveButtons;

        [Header("Edit Elements")]
        [SerializeField] private GameObject[] _editTitleButtons;
        [SerializeField] private GameObject[] _editDescriptionButtons;
        /// <summary>
        /// Cached in Awake from the concept button object; SetInfo relies on it being set.
        /// </summary>
        private ScenarioConceptButtonLayout _conceptButtonLayout;

        private void Awake()
        {
            _conceptButtonLayout = _conceptButtons.GetComponent<ScenarioConceptButtonLayout>();
        }

        private void OnEnable()
        {
            // Each time the panel is enabled it goes back to the summary tab.
            _scenarioSummaryToggle.isOn = true;
        }

        public void SetInfo(ScenarioEntry scenarioEntry)
        {
            DisplayedEntry = scenarioEntry;
            _scenarioSummaryToggle.isOn = true;

            var content = DisplayedEntry.data.scenarioContent;
            _scenarioTitleText.text = content.meta.title;
            _modelTitleText.text = DisplayedEntry.modelName;
            _descriptionText.text = content.meta.description;
            // An empty description is replaced by the placeholder text; SaveDescription keeps it
            // empty when that text is saved unchanged.
            if (content.meta.description == "")
            {
                _descriptionText.text = "Geen beschrijving beschikbaar.";
            }
            _modelThumbnailImage.texture = scenarioEntry.thumbnail;

            // Lets the concept buttons' interactability follow the entry now shown.
            _conceptButtonLayout.SetInteractAbilityForScenario(scenarioEntry);
        }

        public void ShowScenarioSummary(bool enabled)
        {
            // Acting only on true means a toggle being switched off changes nothing; the page
            // switch happens on the call that arrives with true.
            if (!enabled) return;
            _scenarioSummaryPage.SetActive(true);
            scenarioInteractablesList.gameObject.SetActive(false);
        }
        public void ShowScenarioInteractables(bool enabled)
        {
            if (!enabled) return;
            _scenarioSummaryPage.SetActive(false);
            scenarioInteractablesList.gameObject.SetActive(true);
        }
        
        public void ToggleButtonsByListFilterType(ScenarioListFilterTypes filterType)
        {

            // For CONCEPT, TEMPLATES or LIVE exactly one group is shown; any other filter value
            // hides all three.
            _conceptButtons.SetActive( filterType == ScenarioListFilterTypes.CONCEPT);
            _templateButtons.SetActive(filterType == ScenarioListFilterTypes.TEMPLATES);
            _liveButtons.SetActive(filterType == ScenarioListFilterTypes.LIVE);
            
            ToggleEditMode(filterType == ScenarioListFilterTypes.CONCEPT);
        }

        private void ToggleEditMode(bool canEdit)
        {
            // Both fields are locked and every edit button hidden first, then only element 0 of
            // each array returns, and only for concept scenarios. Both arrays need at least one
            // element or the indexing below throws.
            _scenarioTitleText.interactable = false;
            _descriptionText.interactable = false;
                
            foreach (var editButtons in _editTitleButtons) {
                editButtons.SetActive(false);
            }

            foreach (var editButtons in _editDescriptionButtons) {
                editButtons.SetActive(false);
            }

            _editTitleButtons[0].SetActive(canEdit);
            _editDescriptionButtons[0].SetActive(canEdit);
        }


        public void SaveTitle()
        {
            var newTitle = _scenarioTitleText.text;
            // DisplayedEntry is left unchanged here; the null-conditional skips the call when
            // nothing is subscribed.
            ScenarioTitleEdited?.Invoke(newTitle);
        }

        public void RestoreTitle()
        {
            var content = DisplayedEntry.data.scenarioContent;
            // Drops any unsaved typing by reloading the stored title.
            _scenarioTitleText.text = content.meta.title;
        }

        public void SaveDescription()
        {
            var newDescription = _descriptionText.text;
            // Example: the stored description is "" and the field still shows the placeholder, so
            // the event gets "". If the stored description is not empty, the same placeholder text
            // is sent as typed.
            if (DisplayedEntry.data.scenarioContent.meta.description == "" && newDescription == "Geen beschrijving beschikbaar.")
            {
                newDescription = "";
            }
            ScenarioDescriptionEdited?.Invoke(newDescription);
        }

        public void RestoreDescription()
        {
            var content = DisplayedEntry.data.scenarioContent;
            // Same placeholder rule as SetInfo, so restoring an empty description shows the
            // placeholder and not a blank field.
            if (content.meta.description == "")
            {
                _descriptionText.text = "Geen beschrijving beschikbaar.";
                return;
            }
            _descriptionText.text = content.meta.description;

        }

    }
}
