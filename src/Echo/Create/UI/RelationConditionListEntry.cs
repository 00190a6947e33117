using Echo.Scenario;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Echo.Scenario.ParameterUtility;

namespace Echo.Create.UI
{
    /// <summary>
    /// One editable condition row of a relation: an interactable, one of its parameters, a
    /// comparison and a value, written into Content as the user edits. Listeners learn of edits via
    /// ContentChanged and of AND/OR picks via OperatorChanged.
    /// </summary>
    public class RelationConditionListEntry : MonoBehaviour
    {
        //Components
        [Header("Components")]
        [SerializeField] private TMP_Dropdown _interactableDropdown;
        [SerializeField] private TMP_Dropdown _parameterDropdown;
        [SerializeField] private TMP_Dropdown _comparisonDropdown;
        [SerializeField] private CreateDynamicInputField _valueInputField;

        //Toggles
        [Header("Toggles")]
        [SerializeField] private Toggle _conditionalAndToggle;
        [SerializeField] private SetColorPresetToggle _conditionalAndLabelToggle;
        [SerializeField] private Toggle _conditionalOrToggle;
        [SerializeField] private SetColorPresetToggle _conditionalOrLabelToggle;

        private RelationListEntry _relationListEntry;
        private InteractableData _selectedInteractable;
        private ParameterData _selectedParameter;
        /// <summary>
        /// ConditionContent is mutated field by field below; the rules for what that mutation
        /// reaches depend on ConditionContent's type, so callers should read Content after
        /// ContentChanged fires.
        /// </summary>
        private ConditionContent _content;
        public ConditionContent Content { get { return _content; } }

        public event Action<RelationConditionListEntry> ContentChanged;
        public event Action<RelationConditionListEntry, ConditionalOperator> OperatorChanged;


        public void RemoveCondition() => _relationListEntry.RemoveCondition(this);


        #region Initialization


        /// <summary>
        /// Used for a fresh condition: picks the first relational interactable and its first
        /// parameter, so both lists must be non-empty or the [0] lookups throw.
        /// </summary>
        public void Initialize(RelationListEntry entry)
        {
            _relationListEntry = entry;

            var selectedInteractable = _relationListEntry.RelationalInteractableData[0];
            UpdateSelectedInteractable(selectedInteractable);
            var selectedParameter = selectedInteractable.interactableContent.parameters[0];
            UpdateSelectedParameter(selectedParameter);

            // Dropdowns are rebuilt after the selection is set, since the parameter list is taken
            // from _selectedInteractable.
            RefreshInteractableDropdownOptions(0);
            RefreshParameterDropdownOptions(0);
            // Configuration first, then the default text, which overwrites the value shown and
            // resets fieldValue to the parameter default.
            InitializeValueInputFieldConfiguration();
            InitializeValueInputFieldDefaultValue();
        }


        /// <summary>
        /// Restores a saved condition. Must run after Initialize, which sets _relationListEntry. On
        /// an invalid content or an unmatched interactable or parameter it logs and returns,
        /// leaving the row partly updated.
        /// </summary>
        public void InitializeFromContent(ConditionContent content)
        {
            if (!content.IsValid())
            {
                Debug.LogError("Failed to initialize from content. Content is invalid.");
                return;
            }

            var relationalData = _relationListEntry.RelationalInteractableData;
            int selectedIndex = Array.FindIndex(relationalData, data => data.interactableIdentifier == content.interactableIdentifier);
            if (selectedIndex == -1)
            {
                Debug.LogError($"Failed to initialize from content. Interactable with identifier {content.interactableIdentifier} not found. Do interactable and scenario data match?");
                return;
            }

            var selectedInteractable = relationalData[selectedIndex];
            UpdateSelectedInteractable(selectedInteractable);
            RefreshInteractableDropdownOptions(selectedIndex);

            var parameters = _selectedInteractable.interactableContent.parameters;
            // Parameters are matched by title, so two parameters sharing a title resolve to the
            // first one.
            int paramIndex = parameters.FindIndex(data => data.title == content.parameterTitle);
            if (paramIndex == -1)
            {
                Debug.LogError($"Failed to initialize from content. Parameter {content.interactableTitle}.{content.parameterTitle} not found. Do interactable and scenario data match?");
                return;
            }

            var selectedParameter = parameters[paramIndex];
            // UpdateSelectedParameter resets comparison and fieldValue to defaults in _content;
            // they are replaced below when content is assigned.
            UpdateSelectedParameter(selectedParameter);

            RefreshParameterDropdownOptions(paramIndex);

            var compOpNames = ScenarioUtility.GetComparisonOperatorNames();
            // If the saved comparison name is not found the index is -1 and the dropdown receives
            // -1.
            int comparisonIndex = Array.FindIndex(compOpNames, data => data == content.comparison);
            _comparisonDropdown.SetValueWithoutNotify(comparisonIndex);

            // Must precede the wildcard and text steps, since it re-initializes the field and sets
            // its default text.
            InitializeValueInputFieldConfiguration();

            if (ParameterUtility.UsesWildcardConfiguration(_selectedParameter))
            {
                var paramDataType = ParameterUtility.GetParameterDataType(_selectedParameter);
                var usesWildcardValue = CreateInputUtility.UsesWildcardValue(content, _selectedParameter, paramDataType);
                _valueInputField.SetWildcardToggleState(!usesWildcardValue); // Invert state for toggle, since toggle activates/deactivates input fields
                _valueInputField.SetWildcardInput(usesWildcardValue);
            }

            var inputText = CreateInputUtility.GetTextForFieldValue(content, _selectedParameter);
            _valueInputField.SetTextWithoutNotify(inputText);
            // Assigned last so the defaults written by the Update calls above are discarded in
            // favour of the saved content.
            _content = content;
        }


        /// <summary>
        /// Sets both toggles and their label colours without firing
        /// OnConditionalAndToggled/OnConditionalOrToggled, so restoring state raises no
        /// OperatorChanged.
        /// </summary>
        public void SetConditionalOperatorToggle(ConditionalOperator conditionalOperator)
        {
            bool isAnd = conditionalOperator == ConditionalOperator.AND;
            _conditionalAndToggle.SetIsOnWithoutNotify(isAnd);
            _conditionalAndLabelToggle.Toggle(isAnd);
            bool isOr = conditionalOperator == ConditionalOperator.OR;
            _conditionalOrToggle.SetIsOnWithoutNotify(isOr);
            _conditionalOrLabelToggle.Toggle(isOr);
        }


        #endregion //Initialization


        #region Set Content Values/Refresh


        private void RefreshInteractableDropdownOptions(int indexToSelect)
        {
            _interactableDropdown.ClearOptions();
            var optionsToAdd = _relationListEntry.RelationalInteractableData.Select(data => new TMP_Dropdown.OptionData(data.interactableContent.title)).ToList();
            _interactableDropdown.AddOptions(optionsToAdd);
            // SetValueWithoutNotify keeps the rebuild from calling
            // OnInteractableDropdownValueChanged and resetting the row.
            _interactableDropdown.SetValueWithoutNotify(indexToSelect);
        }


        private void RefreshParameterDropdownOptions(int indexToSelect)
        {
            _parameterDropdown.ClearOptions();
            var optionsToAdd = _selectedInteractable.interactableContent.parameters.Select(data => new TMP_Dropdown.OptionData(data.title)).ToList();
            _parameterDropdown.AddOptions(optionsToAdd);
            _parameterDropdown.SetValueWithoutNotify(indexToSelect);
        }


        private void InitializeValueInputFieldConfiguration()
        {
            var parameterDataType = _selectedParameter.GetParameterDataType();
            _valueInputField.Initialize(_selectedParameter, parameterDataType);

            var text = CreateInputUtility.GetTextForFieldValue(_selectedParameter, "defaultValue", parameterDataType);
            _valueInputField.SetupInitialValue(text);
        }


        private void InitializeValueInputFieldDefaultValue()
        {
            var parameterDataType = _selectedParameter.GetParameterDataType();
            var text = CreateInputUtility.GetTextForFieldValue(_selectedParameter, "defaultValue", parameterDataType);
            _valueInputField.SetTextWithoutNotify(text);

            _content.fieldValue = _selectedParameter.GetDefaultJValue(parameterDataType);
        }


        #endregion //Set Content Values/Refresh


        #region UI Callbacks


        /// <summary>
        /// Switching interactable resets the parameter to the first one, the comparison to index 0
        /// and the value to its default.
        /// </summary>
        public void OnInteractableDropdownValueChanged(int index)
        {
            var selectedInteractable = _relationListEntry.RelationalInteractableData[index];
            UpdateSelectedInteractable(selectedInteractable);

            var selectedParameter = selectedInteractable.interactableContent.parameters[0];
            UpdateSelectedParameter(selectedParameter);

            RefreshParameterDropdownOptions(0);
            // Only the dropdown is reset here; _content.comparison was already set to EQUALS by
            // UpdateSelectedParameter, so index 0 is assumed to correspond to it.
            _comparisonDropdown.SetValueWithoutNotify(0);
            InitializeValueInputFieldConfiguration();
            InitializeValueInputFieldDefaultValue();

            ContentChanged?.Invoke(this);
        }


        public void OnParameterDropdownValueChanged(int index)
        {
            var selectedParameter = _selectedInteractable.interactableContent.parameters[index];
            UpdateSelectedParameter(selectedParameter);

            _comparisonDropdown.SetValueWithoutNotify(0);
            InitializeValueInputFieldConfiguration();
            InitializeValueInputFieldDefaultValue();

            ContentChanged?.Invoke(this);
        }


        public void OnComparisonDropdownValueChanged(int index)
        {
            var comparison = ScenarioUtility.GetComparisonOperatorNames()[index];
            _content.comparison = comparison;
            ContentChanged?.Invoke(this);
        }


        /// <summary>
        /// Parses the text by the parameter's data type; other data types leave fieldValue
        /// unchanged but still raise ContentChanged.
        /// </summary>
        public void OnConditionValueChanged(string text)
        {
            var parameterDataType = _selectedParameter.GetParameterDataType();
            switch (parameterDataType)
            {
                case ParameterDataType.FLOAT:
                    var floatValue = ParseDecimalText(text);
                    _content.fieldValue = new JValue(floatValue);
                    break;
                case ParameterDataType.INT:
                    var intValue = ParseIntText(text);
                    _content.fieldValue = new JValue(intValue);
                    break;
                case ParameterDataType.BOOLEAN:
                    var boolValue = _selectedParameter.GetBooleanRepresentationOfString(text);
                    _content.fieldValue = new JValue(boolValue);
                    break;
                case ParameterDataType.STRING:
                    _content.fieldValue = new JValue(text);
                    break;
            }
            ContentChanged?.Invoke(this);
        }


        public void OnConditionalAndToggled(bool selected)
        {
            // Ignores the toggle turning off, so switching from AND to OR raises one event, not
            // two.
            if (!selected) return;
            OperatorChanged?.Invoke(this, ConditionalOperator.AND);
        }


        public void OnConditionalOrToggled(bool selected)
        {
            if (!selected) return;
            OperatorChanged?.Invoke(this, ConditionalOperator.OR);
        }


        #endregion //UI Callbacks


        #region Helper


        private void UpdateSelectedInteractable(InteractableData data)
        {
            _selectedInteractable = data;
            SetDefaultContentValues(data);
        }


        private void UpdateSelectedParameter(ParameterData data)
        {
            _selectedParameter = data;
            SetDefaultContentValues(data);
        }


        /// <summary>
        /// Copies title and identifier; the identifier is what InitializeFromContent matches on
        /// when restoring.
        /// </summary>
        private void SetDefaultContentValues(InteractableData data)
        {
            _content.interactableTitle = data.interactableContent.title;
            _content.interactableIdentifier = data.interactableIdentifier;
        }


        /// <summary>
        /// Any parameter change resets comparison to EQUALS and the value to the parameter default.
        /// </summary>
        private void SetDefaultContentValues(ParameterData data)
        {
            _content.parameterTitle = data.title;
            _content.comparison = ScenarioUtility.ToComparisonString(ComparisonOperator.EQUALS);
            var parameterDataType = data.GetParameterDataType();
            _content.fieldValue = data.GetDefaultJValue(parameterDataType);
        }


        #endregion //Helper


        #region Unity Events


        /// <summary>
        /// Called when user has exited the media browser.
        /// </summary>
        public void OnMediaBrowserExited()
        {
            //Ignore event if component is disabled
            if (!isActiveAndEnabled) return;

            // Forwarded only while active, per the guard above.
            _valueInputField.OnMediaBrowserExited();
        }


        #endregion //Unity Events
    }
}
