using Echo.Shared;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Echo.Scenario {
    /// <summary>
    /// Rotary knob held as a float. Changes replace the value at once, with no fading.
    /// </summary>
    [Serializable]
    public class PhysicalRotaryKnobInstance : ParameterInstance {
        // Create Values
        [Header("Create Values")]
        public float defaultValue;
        /// <summary>
        /// The limits are neither synced nor saved, and this class never checks currentValue
        /// against them.
        /// </summary>
        public float minValue;
        public float maxValue = 1f;

        // Explore Values
        [Header("Explore Values")]
        public float currentValue;

        #region Events

        /// <summary>
        /// Raised before the stored value changes, whether it came from script, a condition or
        /// another participant.
        /// </summary>
        public event RotaryKnobStateManuallyChangedHandler ManuallyChanged;

        public delegate void RotaryKnobStateManuallyChangedHandler(float newValue);

        #endregion

        #region Setters

        /// <summary>
        /// Unlike the button and lever, an equal value is stored and signalled again.
        /// </summary>
        public void SetValue(FloatValue value, bool signalChange) {
            currentValue = value.value;

            if (signalChange)
                SignalChange(value);
        }

        #endregion

        #region Create Mode

        public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context) {
            base.InitializeDefaultValuesForGuide(data, context);

            defaultValue = ParameterUtility.GetFieldValue<float>(data, DEFAULT_VALUE_FIELD_NAME);
            currentValue = defaultValue;

            SignalChange(FloatValue.Default(defaultValue));
            SignalChange(FloatValue.Current(currentValue, ChangeType.INITIALIZATION_VALUE));
        }

        #endregion

        #region Scenario Mode

        /// <summary>
        /// Unlike the lever, the default is left unchanged here.
        /// </summary>
        public override void InitializeScenarioValuesForGuide(ScenarioActionData data) {
            base.InitializeScenarioValuesForGuide(data);

            float startValue = ParameterUtility.GetStartValue<float>(data);
            ManuallyChanged?.Invoke(startValue);

            FloatValue value = FloatValue.Current(startValue, ChangeType.INITIALIZATION_VALUE);
            SetValue(value, true);
        }

        public override void OnScenarioStartForGuide(ScenarioActionData data) {
            base.OnScenarioStartForGuide(data);

            FloatValue value = FloatValue.Current(currentValue, ChangeType.SCENARIO_VALUE);
            SignalChange(value);
        }

        protected override void OnUpdateFromCondition(ConditionAction action) {
            base.OnUpdateFromCondition(action);

            float newEndValue = ParameterUtility.GetNewEndValue<float>(action.data);
            // A local action is reported as a user change; otherwise it counts as an
            // interpolation.
            ChangeType type = action.isLocal ? ChangeType.USER_VALUE : ChangeType.INTERPOLATION_VALUE;
            ManuallyChanged?.Invoke(newEndValue);

            FloatValue value = FloatValue.Current(newEndValue, type, action.ownerActorNumber);
            SetValue(value, true);
        }

        #endregion

        #region Messaging

        /// <summary>
        /// On the guide side, received values are applied and passed on again.
        /// </summary>
        public override void OnValueUpdateReceivedForGuide(ChangeInfo change) {
            base.OnValueUpdateReceivedForGuide(change);

            if (JValueUtility.TryGetValue(change.value, out float newValue)) {
                ManuallyChanged?.Invoke(newValue);
                FloatValue value = FloatValue.Current(newValue, change.changeType, change.ownerActorNumber);
                SetValue(value, true);
            } else {
                Debug.LogWarning("Failed to get new value for " + title + " on value update received.");
            }
        }

        public override void OnValueUpdateReceivedForExplore(ChangeInfo change) {
            base.OnValueUpdateReceivedForExplore(change);

            if (!JValueUtility.TryGetValue(change.value, out float newValue)) {
                Debug.LogWarning("Failed to get new value for " + title + " on value update received.");
                return;
            }

            switch (change.fieldName) {
                case DEFAULT_VALUE_FIELD_NAME:
                    defaultValue = newValue;
                    return;
                case CURRENT_VALUE_FIELD_NAME:
                    ManuallyChanged?.Invoke(newValue);
                    FloatValue updatedValue = FloatValue.Current(newValue, change.changeType, change.ownerActorNumber);
                    // The explore side applies the value without passing it on, so it is not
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
            // The knob's type tag is 0.
            json[DATA_TYPE_FIELD_NAME] = (int)ParameterDataType.FLOAT;
        }

        #endregion

        #region Parameter Logic

        protected override void OnUpdateDefaultBehaviourForGuide(JValue newValue) {
            base.OnUpdateDefaultBehaviourForGuide(newValue);

            if (!JValueUtility.TryGetValue(newValue, out float floatValue)) {
                Debug.LogWarning("Failed to get new value for " + title + " on updating default behaviour.");
                return;
            }

            defaultValue = floatValue;
        }

        /// <summary>
        /// This reset does not raise ManuallyChanged, unlike the button and lever resets.
        /// </summary>
        protected override void OnUpdateFromResetToDefaultValue(FallbackAction action) {
            base.OnUpdateFromResetToDefaultValue(action);

            FloatValue value = FloatValue.Current(ParameterUtility.GetNewEndValue<float>(action.data), ChangeType.SCENARIO_VALUE, action.ownerActorNumber);
            SetValue(value, true);
        }

        /// <summary>
        /// Loading and constraint resets only run the base handling and then log an error; the
        /// value is left unchanged.
        /// </summary>
        public override void LoadValue(JValue value, ChangeType type) {
            base.LoadValue(value, type);

            Debug.LogError("Loading local values is not supported for physical rotary knob parameters.");
        }

        protected override void OnResetFromConstraint(JValue previousValue) {
            base.OnResetFromConstraint(previousValue);

            Debug.LogError("Resetting from constraint is not supported for physical rotary knob parameters.");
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

        /// <summary>
        /// The limits are not copied, so a clone keeps min 0 and max 1.
        /// </summary>
        public override ParameterInstance Clone() {
            PhysicalRotaryKnobInstance other = new PhysicalRotaryKnobInstance();

            other.title = title;
            other.defaultValue = defaultValue;
            other.currentValue = currentValue;

            return other;
        }

        #endregion
    }
}
