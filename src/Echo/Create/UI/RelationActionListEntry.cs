using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Echo.Scenario;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Echo.Scenario.ParameterUtility;

namespace Echo.Create.UI
{
    /// <summary>
    /// This class handles changing parameter values of a target interactable.
    /// <seealso cref="RelationListEntry"/>
    /// </summary>
    public class RelationActionListEntry : MonoBehaviour
    {
        public event Action<RelationActionListEntry> DataChanged;

        [Header("Components")]
        [SerializeField] private TMP_Dropdown _interactableDropdown;
        [SerializeField] private TMP_Dropdown _parameterDropdown;
        [SerializeField] private TMP_Dropdown _dropdownProgressType;
        [SerializeField] private TMP_InputField _inputDurationOrSpeedValue;
        [SerializeField] private TMP_InputField _inputDelayValue;
        [SerializeField] private CreateDynamicInputField _inputEndValue;
        [SerializeField] private TMP_Dropdown _behaviourDropdown;

        private RelationListEntry _relationListEntry;
        private ConditionActionData _actionData;

        private InteractableData _selectedInteractable;
        private ParameterData _selectedParameter;

        public ConditionActionData ActionData => _actionData;

        /// <summary>
        /// Set up the component by initializing its components with the given
        /// default values.
        /// </summary>
        public void Initialize(RelationListEntry entry)
        {
            // The relation entry must be set first; every step below reads its interactable list.
            _relationListEntry = entry;

            // We select the second interactable, because the first is this entry.
            InteractableData secondInteractableData = _relationListEntry.RelationalInteractableData[1];
            // Selecting the interactable and then the parameter rewrites _actionData's target,
            // parameter and timing fields; the dropdowns are only filled afterwards so their shown
            // index matches.
            UpdateSelectedInteractable(secondInteractableData);

            ParameterData defaultData = secondInteractableData.interactableContent.parameters[0];
            UpdateSelectedParameter(defaultData);

            RefreshInteractableDropdownOptions(1);
            RefreshParameterDropdownOptions(0);

            // Must follow UpdateSelectedParameter, which resets duration, speed and delay to the
            // values shown here.
            InitializeSpeedOrDurationAndDelayDefaultValue();
            InitializeValueInputFieldConfiguration();
            InitializeValueInputFieldDefaultValue();
        }

        /// <summary>
        /// Expects Initialize-style setup of _relationListEntry already done; an unknown identifier
        /// or parameter title gives index -1 and the indexing throws.
        /// </summary>
        public void InitializeFromActionData(ConditionActionData actionData)
        {
            InteractableData[] interactableDatas = _relationListEntry.RelationalInteractableData;
            int interactableIndex = Array.FindIndex(interactableDatas,
                data => data.interactableIdentifier == actionData.interactableIdentifier);

            UpdateSelectedInteractable(interactableDatas[interactableIndex]);
            RefreshInteractableDropdownOptions(interactableIndex);

            List<ParameterData> parameterDatas = _selectedInteractable.interactableContent.parameters;
            int parameterIndex =
                parameterDatas.FindIndex(data => data.title == actionData.parameterTitle);

            // Resets _actionData to parameter defaults, which is harmless because the stored
            // actionData replaces it below.
            UpdateSelectedParameter(parameterDatas[parameterIndex]);
            RefreshParameterDropdownOptions(parameterIndex);

            int progressType = actionData.progressType;
            _dropdownProgressType.SetValueWithoutNotify(progressType);

            InitializeInputDurationOrSpeedFromActionData(actionData);

            // Invariant culture keeps the decimal point a dot whatever the machine locale,
            // matching how the text is parsed back.
            string delay = actionData.delay.ToString(CultureInfo.InvariantCulture);
            _inputDelayValue.SetTextWithoutNotify(delay);
            InitializeInputEndValueFromActionData(actionData);

            int behaviourDropdownIndex = CreateInputUtility.GetBehaviourDropdownIndexFromBool(actionData.updatesDefaultBehaviour);
            _behaviourDropdown.SetValueWithoutNotify(behaviourDropdownIndex);
            // Assigned last, since the Update calls above write into the old _actionData while
            // building the view.
            _actionData = actionData;
        }

        /// <summary>
        /// Only the field for the stored progress type is filled; other values leave the text
        /// unchanged.
        /// </summary>
        private void InitializeInputDurationOrSpeedFromActionData(ConditionActionData actionData)
        {
            ParameterProgressType progressType = (ParameterProgressType)actionData.progressType;
            switch (progressType)
            {
                case ParameterProgressType.DURATION_BASED:
                {
                    string duration = actionData.duration.ToString(CultureInfo.InvariantCulture);
                    _inputDurationOrSpeedValue.SetTextWithoutNotify(duration);
                    break;
                }
                case ParameterProgressType.SPEED_BASED:
                {
                    string speed = actionData.speed.ToString(CultureInfo.InvariantCulture);
                    _inputDurationOrSpeedValue.SetTextWithoutNotify(speed);
                    break;
                }
            }
        }
        
        private void InitializeInputEndValueFromActionData(ConditionActionData actionData)
        {
            // Rebuilds the field for the selected parameter before the wildcard state and stored
            // value are applied on top.
            InitializeValueInputFieldConfiguration();
            ParameterDataType parameterType = _selectedParameter.GetParameterDataType();

            if (_selectedParameter.UsesWildcardConfiguration())
            {
                bool usesWildcardValue = CreateInputUtility.UsesWildcardValue(actionData, _selectedParameter, parameterType);
                // The toggle is set to the opposite of the wildcard flag, so it reads on when a
                // concrete value is used.
                _inputEndValue.SetWildcardToggleState(!usesWildcardValue);
                _inputEndValue.SetWildcardInput(usesWildcardValue);
            }

            string text = CreateInputUtility.GetTextForFieldValue(actionData, _selectedParameter);
            _inputEndValue.SetTextWithoutNotify(text);
        }

        /// <summary>
        /// Refreshes the content of the dropdown.
        /// </summary>
        private void RefreshInteractableDropdownOptions(int indexToSelect)
        {
            // Options mirror RelationalInteractableData order, so a dropdown index is also an
            // index into that array.
            _interactableDropdown.ClearOptions();
            List<TMP_Dropdown.OptionData> optionDatas =
                _relationListEntry.RelationalInteractableData.Select(data => new TMP_Dropdown.OptionData(data.interactableContent.title)).ToList();
            _interactableDropdown.AddOptions(optionDatas);
            _interactableDropdown.SetValueWithoutNotify(indexToSelect);
        }

        /// <summary>
        /// Refreshes the content of the dropdown.
        /// </summary>
        private void RefreshParameterDropdownOptions(int indexToSelect)
        {
            // Options mirror the parameter list order, so OnParameterDropdownValueChanged can
            // index it directly.
            _parameterDropdown.ClearOptions();
            List<TMP_Dropdown.OptionData> optionDatas =
                _selectedInteractable.interactableContent.parameters.Select(data => new TMP_Dropdown.OptionData(data.title)).ToList();
            _parameterDropdown.AddOptions(optionDatas);
            _parameterDropdown.SetValueWithoutNotify(indexToSelect);
        }
        
        /// <summary>
        /// Initializes the value input field based on the currently selected parameter.
        /// </summary>
        private void InitializeValueInputFieldConfiguration()
        {
            ParameterDataType dataType = _selectedParameter.GetParameterDataType();
            // Sets the field up for the parameter's data type, then seeds it with the parameter's
            // default value.
            _inputEndValue.Initialize(_selectedParameter, dataType);

            string text = CreateInputUtility.GetTextForFieldValue(_selectedParameter, "defaultValue", dataType);
            _inputEndValue.SetupInitialValue(text);
        }

        private void InitializeValueInputFieldDefaultValue()
        {
            ParameterDataType parameterType = _selectedParameter.GetParameterDataType();
            string text = CreateInputUtility.GetTextForFieldValue(_selectedParameter, "defaultValue", parameterType);
            _inputEndValue.SetTextWithoutNotify(text);
            // Keeps the stored end value in step with the default text just shown.
            _actionData.newEndValue = _selectedParameter.GetDefaultJValue(parameterType);
        }

        /// <summary>
        /// Initialize the speed or duration input field value and the delay input
        /// field value.
        /// </summary>
        private void InitializeSpeedOrDurationAndDelayDefaultValue()
        {
            // Shows duration or speed according to the stored progress type; unknown values leave
            // the field unchanged.
            switch ((ParameterProgressType)_actionData.progressType)
            {
                case ParameterProgressType.DURATION_BASED:
                {
                    float defaultDuration = _actionData.duration;
                    // These use current-culture ToString, unlike the invariant formatting used
                    // when loading saved data.
                    _inputDurationOrSpeedValue.SetTextWithoutNotify(defaultDuration.ToString());
                    break;
                }
                case ParameterProgressType.SPEED_BASED:
                {
                    float defaultSpeed = _actionData.speed;
                    _inputDurationOrSpeedValue.SetTextWithoutNotify(defaultSpeed.ToString());
                    break;
                }
            }

            float defaultDelay = _actionData.delay;
            _inputDelayValue.SetTextWithoutNotify(defaultDelay.ToString());
        }

        /// <summary>
        /// Delete the calling element.
        /// </summary>
        public void RemoveAction()
        {
            _relationListEntry.RemoveAction(this);
        }

        /// <summary>
        /// Called when the selected option of the interactable dropdown gets changed.
        /// </summary>
        public void OnInteractableDropdownValueChanged(int index)
        {
            // Index relies on the dropdown options being built from the same array in the same
            // order.
            InteractableData selectedData = _relationListEntry.RelationalInteractableData[index];
            UpdateSelectedInteractable(selectedData);

            // Changing interactable always falls back to its first parameter, which must exist.
            ParameterData defaultData = selectedData.interactableContent.parameters[0];
            UpdateSelectedParameter(defaultData);

            RefreshParameterDropdownOptions(0);

            // Parameter selection above reset timing and end value, so every field is redrawn to
            // match.
            InitializeSpeedOrDurationAndDelayDefaultValue();
            InitializeValueInputFieldConfiguration();
            InitializeValueInputFieldDefaultValue();
            _dropdownProgressType.SetValueWithoutNotify(_actionData.progressType);
            int behaviourDropdownIndex = CreateInputUtility.GetBehaviourDropdownIndexFromBool(_actionData.updatesDefaultBehaviour);
            _behaviourDropdown.SetValueWithoutNotify(behaviourDropdownIndex);

            DataChanged?.Invoke(this);
        }

        /// <summary>
        /// Called when the selected option of the parameter dropdown gets changed.
        /// </summary>
        public void OnParameterDropdownValueChanged(int index)
        {
            ParameterData selectedData = _selectedInteractable.interactableContent.parameters[index];
            UpdateSelectedParameter(selectedData);

            InitializeSpeedOrDurationAndDelayDefaultValue();
            InitializeValueInputFieldConfiguration();
            InitializeValueInputFieldDefaultValue();

            // UpdateSelectedParameter reset progressType to 0, so the dropdown is moved back to
            // match.
            int currentProgressType = _actionData.progressType;
            _dropdownProgressType.SetValueWithoutNotify(currentProgressType);
            int behaviourDropdownIndex = CreateInputUtility.GetBehaviourDropdownIndexFromBool(_actionData.updatesDefaultBehaviour);
            _behaviourDropdown.SetValueWithoutNotify(behaviourDropdownIndex);

            DataChanged?.Invoke(this);
        }

        /// <summary>
        /// Called when the selected option of the progress type dropdown gets changed.
        /// </summary>
        public void OnProgressTypeChange(int index)
        {
            // Switches to the stored value of the new mode, so duration and speed each keep their
            // own value across switches.
            switch ((ParameterProgressType)index)
            {
                case ParameterProgressType.DURATION_BASED:
                {
                    float defaultDuration = _actionData.duration;
                    _inputDurationOrSpeedValue.SetTextWithoutNotify(defaultDuration.ToString());
                    break;
                }
                case ParameterProgressType.SPEED_BASED:
                {
                    float defaultSpeed = _actionData.speed;
                    _inputDurationOrSpeedValue.SetTextWithoutNotify(defaultSpeed.ToString());
                    break;
                }
            }

            // Set after the field update; the field text does not raise
            // OnSpeedOrDurationValueChanged, so the write is not swapped into the wrong field.
            _actionData.progressType = index;
            DataChanged?.Invoke(this);
        }

        /// <summary>
        /// Called when the speed or duration input fields value gets changed.
        /// 
        /// Depending on the selected progress type, the changed value will either be assigned to <see cref="_actionData.duration"/>
        /// or to <see cref="_actionData.speed"/>.
        /// </summary>
        public void OnSpeedOrDurationValueChanged(string text)
        {
            // The same text field serves both modes; the stored progress type decides which value
            // receives it.
            ParameterProgressType currentProgressType = (ParameterProgressType)_actionData.progressType;
            switch (currentProgressType)
            {
                case ParameterProgressType.DURATION_BASED:
                {
                    decimal newDuration = ParseDecimalText(text);
                    _actionData.duration = (float)newDuration;
                    break;
                }
                case ParameterProgressType.SPEED_BASED:
                {
                    decimal newSpeed = ParseDecimalText(text);
                    _actionData.speed = (float)newSpeed;
                    break;
                }
            }

            DataChanged?.Invoke(this);
        }

        /// <summary>
        /// Called when the delay input fields value gets changed.
        /// </summary>
        public void OnDelayValueChanged(string text)
        {
            decimal delay = ParseDecimalText(text);
            _actionData.delay = (float)delay;

            DataChanged?.Invoke(this);
        }

        /// <summary>
        /// Called when the edn value input fields value gets changed.
        /// </summary>
        public void OnEndValueChanged(string text)
        {
            ParameterDataType parameterType = _selectedParameter.GetParameterDataType();
            switch (parameterType)
            {
                case ParameterDataType.FLOAT:
                {
                    // Wildcard-capable floats are stored as float, others as decimal, so the JSON
                    // number type differs between the two.
                    if (_selectedParameter.UsesWildcardConfiguration())
                    {
                        float val = ParseFloatText(text);
                        _actionData.newEndValue = new JValue(val);
                    }
                    else
                    {
                        decimal val = ParseDecimalText(text);
                        _actionData.newEndValue = new JValue(val);
                    }
                    break;
                }
                case ParameterDataType.INT:
                {
                    // Parsed as int but widened to float, so the end value is stored as a floating
                    // JSON number.
                    float val = ParseIntText(text);
                    
                    _actionData.newEndValue = new JValue(val);
                    break;
                }
                case ParameterDataType.BOOLEAN:
                {
                    // Boolean text is mapped through the parameter's own true or false labels.
                    bool val = _selectedParameter.GetBooleanRepresentationOfString(text);
                    _actionData.newEndValue = new JValue(val);
                    break;
                }
                case ParameterDataType.STRING:
                {
                    _actionData.newEndValue = new JValue(text);
                    break;
                }
            }

            DataChanged?.Invoke(this);
        }

        /// <summary>
        /// Called when the behaviour dropdown value gets changed.
        /// </summary>
        public void OnBehaviourDropdownValueChanged(int index)
        {
            // Dropdown index maps to the updates-default-behaviour flag through the shared
            // utility, the reverse of the mapping used when loading.
            bool updatesBehaviour = CreateInputUtility.GetUpdatesDefaultBehaviourFromDropdownIndex(index);
            _actionData.updatesDefaultBehaviour = updatesBehaviour;

            DataChanged?.Invoke(this);
        }

        /// <summary>
        /// Sets the currently selected interactable and passes it down to <see cref="SetDefaultActionDataValues"/>.
        /// </summary>
        /// <param name="data">The <see cref="InteractableData"/> that should be selected.</param>
        private void UpdateSelectedInteractable(InteractableData data)
        {
            _selectedInteractable = data;
            SetDefaultActionDataValues(data);
        }

        /// <summary>
        /// Sets the currently selected parameter and passes it down to <see cref="SetDefaultActionDataValues"/>.
        /// </summary>
        /// <param name="defaultData">The <see cref="ParameterData"/> that should be selected.</param>
        private void UpdateSelectedParameter(ParameterData defaultData)
        {
            _selectedParameter = defaultData;
            // Picking a parameter resets all timing, behaviour and end value data for the action:
            // progress type 0, duration 0, delay 0, speed 1, behaviour off.
            SetDefaultActionDataValues(defaultData);
        }

        /// <summary>
        /// Applies the default values of an <see cref="InteractableData"/> object to the <see cref="_actionData"/>.
        /// </summary>
        /// <param name="data"><see cref="InteractableData"/> instance containing the default values.</param>
        private void SetDefaultActionDataValues(InteractableData data)
        {
            _actionData.interactableTitle = data.interactableContent.title;
            _actionData.interactableIdentifier = data.interactableIdentifier;
        }

        /// <summary>
        /// Applies the default values of a <see cref="ParameterData"/> object to the <see cref="_actionData"/>.
        /// </summary>
        /// <param name="defaultData"><see cref="ParameterData"/> instance containing the default values.</param>
        private void SetDefaultActionDataValues(ParameterData defaultData)
        {
            _actionData.parameterTitle = defaultData.title;
            // Progress type 0 is whatever the enum's first value is; callers re-sync the dropdown
            // from this.
            _actionData.progressType = 0;
            _actionData.duration = 0f;
            _actionData.delay = 0f;
            _actionData.speed = 1f;
            _actionData.updatesDefaultBehaviour = false;
            ParameterDataType dataType = defaultData.GetParameterDataType();
            _actionData.newEndValue = defaultData.GetDefaultJValue(dataType);
            // Fallback duration depends only on the parameter's data type.
            _actionData.fallbackDuration = GetDefaultFallbackDuration(dataType);
        }

        /// <summary>
        /// Calls <see cref="CreateDynamicInputField.OnMediaBrowserExited"/> for this actions end value input field.
        /// </summary>
        public void OnMediaBrowserExited()
        {
            // Inactive entries ignore the event, since every action entry is notified when the
            // media browser closes.
            if (!isActiveAndEnabled)
            {
                return;
            }

            _inputEndValue.OnMediaBrowserExited();
        }
    }
}
