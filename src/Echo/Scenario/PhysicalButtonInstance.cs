using Echo.Shared;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Echo.Scenario {
    /// <summary>
    /// Button parameter held as a state string. Changes replace the state at once, with no fading.
    /// </summary>
    [Serializable]
    public class PhysicalButtonInstance : ParameterInstance {
        // Create Values
        [Header("Create Values")]
        public string defaultValue = "Released";

        // Explore Values
        [Header("Explore Values")]
        public string currentValue;

        #region Events

        /// <summary>
        /// Raised before the stored state changes, whether the new state came from script, a
        /// condition, a fallback or another participant.
        /// </summary>
        public event ButtonStateManuallyChangedHandler ManuallyChanged;

        public delegate void ButtonStateManuallyChangedHandler(string newState);

        #endregion

        #region Setters

        /// <summary>
        /// An equal state is ignored, so a repeated state is neither stored nor signalled twice.
        /// </summary>
        public void SetValue(StringValue value, bool signalChange = true) {
            if (value.value == currentValue)
                return;

            currentValue = value.value;

            if (signalChange)
                SignalChange(value);
        }

        #endregion

        #region Create Mode

        public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context) {
            base.InitializeDefaultValuesForGuide(data, context);

            defaultValue = ParameterUtility.GetFieldValue<string>(data, DEFAULT_VALUE_FIELD_NAME);
            currentValue = defaultValue;

            SignalChange(StringValue.Default(defaultValue));
            // Sent directly instead of through SetValue, because currentValue already equals the
            // default and SetValue would drop it.
            SignalChange(StringValue.Current(currentValue, ChangeType.INITIALIZATION_VALUE));
        }

        #endregion

        #region Scenario Mode

        /// <summary>
        /// Unlike the lever, the default is left unchanged here.
        /// </summary>
        public override void InitializeScenarioValuesForGuide(ScenarioActionData data) {
            base.InitializeScenarioValuesForGuide(data);

            string startValue = ParameterUtility.GetStartValue<string>(data);
            ManuallyChanged?.Invoke(startValue);

            StringValue value = StringValue.Current(startValue, ChangeType.INITIALIZATION_VALUE);
            SetValue(value, true);
        }

        public override void OnScenarioStartForGuide(ScenarioActionData data) {
            base.OnScenarioStartForGuide(data);

            StringValue value = StringValue.Current(currentValue, ChangeType.SCENARIO_VALUE);
            SignalChange(value);
        }

        protected override void OnUpdateFromCondition(ConditionAction action) {
            base.OnUpdateFromCondition(action);

            string newEndValue = ParameterUtility.GetNewEndValue<string>(action.data);
            // A local action is reported as a user change; otherwise it counts as an
            // interpolation.
            ChangeType type = action.isLocal ? ChangeType.USER_VALUE : ChangeType.INTERPOLATION_VALUE;

            ManuallyChanged?.Invoke(newEndValue);
            StringValue value = StringValue.Current(newEndValue, type, action.ownerActorNumber);
            SetValue(value, true);
        }

        #endregion

        #region Messaging

        /// <summary>
        /// On the guide side, received states are applied and passed on again.
        /// </summary>
        public override void OnValueUpdateReceivedForGuide(ChangeInfo change) {
            base.OnValueUpdateReceivedForGuide(change);

            if (JValueUtility.TryGetValue(change.value, out string newValue)) {
                ManuallyChanged?.Invoke(newValue);
                StringValue value = StringValue.Current(newValue, change.changeType, change.ownerActorNumber);
                SetValue(value, true);
            } else {
                Debug.LogWarning("Failed to get new value for " + title + " on value update received.");
            }
        }

        public override void OnValueUpdateReceivedForExplore(ChangeInfo change) {
            base.OnValueUpdateReceivedForExplore(change);

            if (!JValueUtility.TryGetValue(change.value, out string newValue)) {
                Debug.LogWarning("Failed to get new value for " + title + " on value update received.");
                return;
            }

            switch (change.fieldName) {
                case DEFAULT_VALUE_FIELD_NAME:
                    defaultValue = newValue;
                    return;
                case CURRENT_VALUE_FIELD_NAME:
                    ManuallyChanged?.Invoke(newValue);
                    StringValue updatedValue = StringValue.Current(newValue, change.changeType, change.ownerActorNumber);
                    // The explore side applies the state without passing it on, so it is not
                    // echoed.
                    SetValue(updatedValue, false);
                    return;
            }
        }

        #endregion

        #region Saving and Loading

        public override void AddFieldsToJson(JObject json) {
            base.AddFieldsToJson(json);

            json[DEFAULT_VALUE_FIELD_NAME] = defaultValue;
            // The button and lever share type tag 3.
            json[DATA_TYPE_FIELD_NAME] = (int)ParameterDataType.STRING;
        }

        #endregion

        #region Parameter Logic

        protected override void OnUpdateDefaultBehaviourForGuide(JValue newValue) {
            base.OnUpdateDefaultBehaviourForGuide(newValue);

            if (!JValueUtility.TryGetValue(newValue, out string stringValue)) {
                Debug.LogWarning("Failed to get new value for " + title + " on updating default behaviour.");
                return;
            }

            defaultValue = stringValue;
        }

        protected override void OnUpdateFromResetToDefaultValue(FallbackAction action) {
            base.OnUpdateFromResetToDefaultValue(action);

            string newEndValue = ParameterUtility.GetNewEndValue<string>(action.data);
            ManuallyChanged?.Invoke(newEndValue);

            // A fallback reset is tagged as a scenario value rather than an interpolation.
            StringValue value = StringValue.Current(newEndValue, ChangeType.SCENARIO_VALUE, action.ownerActorNumber);
            SetValue(value, true);
        }

        /// <summary>
        /// Loading and constraint resets only run the base handling and then log an error; the
        /// state is left unchanged.
        /// </summary>
        public override void LoadValue(JValue value, ChangeType type) {
            base.LoadValue(value, type);

            Debug.LogError("Loading local values is not supported for physical button parameters.");
        }

        protected override void OnResetFromConstraint(JValue previousValue) {
            base.OnResetFromConstraint(previousValue);

            Debug.LogError("Resetting from constraint is not supported for physical button parameters.");
        }

        public override JValue GetCurrentJValue() {
            return new JValue(currentValue);
        }

        public override JValue GetCreateJValue(string fieldName) {
            if (fieldName == DEFAULT_VALUE_FIELD_NAME)
                return new JValue(defaultValue);

            return null;
        }

        #endregion

        #region Duplication

        public override ParameterInstance Clone() {
            PhysicalButtonInstance other = new PhysicalButtonInstance();

            other.title = title;
            other.defaultValue = defaultValue;
            other.currentValue = currentValue;

            return other;
        }

        #endregion
    }
}
