/*
 * Shows one scenario row in a list and passes the user's actions on to the nearest
 * IScenarioListEntryManager among its parents. SetEntryData fills in title, model name and date
 * from a ScenarioEntry. SetEntryType picks which panel marks the row as selected. It must run
 * before the first SelectScenario, because that method switches the chosen panel on and off.
 */
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class ScenarioListEntry : MonoBehaviour
    {
        [Header("Selection Components")]
        public Toggle toggle;
        [SerializeField]
        private GameObject _defaultPanel;
        [SerializeField]
        private GameObject _defaultSelectedPanel;
        [SerializeField]
        private GameObject _conceptSelectedPanel;
        
        [Header("Entry Components")]
        [SerializeField]
        private TMP_Text _scenarioTitle;
        [SerializeField]
        private TMP_Text _scenarioModel;
        [SerializeField]
        private TMP_Text _scenarioDate;

        [Header("Scenario Data")]
        public ScenarioEntry scenarioEntryData;

        private IScenarioListEntryManager _manager;
        /// <summary>
        /// The panel shown while the row is selected. Only SetEntryType sets it.
        /// </summary>
        private GameObject _selectionPanel;
        
        private void OnEnable()
        {
            // Looked up again on each enable, so a row moved under another manager and re-enabled
            // reports to the new one.
            _manager = GetComponentInParent<IScenarioListEntryManager>();
        }

        public void SetEntryData(ScenarioEntry entryData)
        {
            scenarioEntryData = entryData;

            SetScenarioTitle();
            // The model and date fields are optional in the prefab. The title field is not, since
            // SetScenarioTitle reads it directly.
            if (_scenarioModel != null)
            {
                _scenarioModel.text = scenarioEntryData.modelName;
            }
            if (_scenarioDate != null)
            {
                _scenarioDate.text = scenarioEntryData.date;
            }
        }
        
        /// <summary>
        /// When the title carries a LocalizeStringEvent, its text is left to localization.
        /// Otherwise an empty or null meta title shows "&lt;MISSING NAME&gt;".
        /// </summary>
        private void SetScenarioTitle()
        {
            if(_scenarioTitle.GetComponent(typeof(UnityEngine.Localization.Components.LocalizeStringEvent)) != null)
            {
                return;
            }

            ScenarioContent content = scenarioEntryData.data.scenarioContent;
            _scenarioTitle.text = (string.IsNullOrEmpty(content.meta.title)) ? "<MISSING NAME>" : content.meta.title;
        }

        /// <summary>
        /// Live and template rows share the default selected panel, and concept rows use their own.
        /// A value not listed keeps the previous panel.
        /// </summary>
        public void SetEntryType(ScenarioListFilterTypes type)
        {
            switch (type)
            {
                case ScenarioListFilterTypes.LIVE:
                    _selectionPanel = _defaultSelectedPanel;
                    break;
                case ScenarioListFilterTypes.CONCEPT:
                    _selectionPanel = _conceptSelectedPanel;
                    break;
                case ScenarioListFilterTypes.TEMPLATES:
                    _selectionPanel = _defaultSelectedPanel;
                    break;
            }
        }
        
        /// <summary>
        /// Needs a LayoutElement on the same object.
        /// </summary>
        public void SetEntryHeight(float height)
        {
            GetComponent<LayoutElement>().preferredHeight = height;
        }

        /// <summary>
        /// Tells the manager first, then swaps panels, so the default panel is visible exactly when
        /// the row is not selected.
        /// </summary>
        public void SelectScenario(bool isSelected)
        {
            if (isSelected)
            {
                _manager.SelectScenario(scenarioEntryData);
            }
            else
            {
                _manager.DeselectScenario();
            }
            _defaultPanel.SetActive(!isSelected);
            _selectionPanel.SetActive(isSelected);
        }

        /// <summary>
        /// Acts on the manager's current selection, and no entry data is passed. The same holds for
        /// DeleteScenario.
        /// </summary>
        public void DuplicateScenario()
        {
            _manager.DuplicateScenario();
        }
        
        public void DeleteScenario()
        {
            _manager.DeleteScenario();
        }  
    }
}
