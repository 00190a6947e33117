using Echo.Shared;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Echo.Scenario {
    /// <summary>
    /// Whole-number parameter with a default, limits and a current value. Scripted, conditional and
    /// fallback changes fade from _interpolationStartValue toward a target, rounding each step to
    /// an int.
    /// </summary>
    [Serializable]
    public class IntegerInstance : ParameterInstance {
        // Create Values
        [Header("Create Values")]
        public int defaultValue;
        /// <summary>
        /// Limits are stored, synced and saved only; no code in this class clamps currentValue to
        /// them.
        /// </summary>
        public int minValue;
        public int maxValue;

        // Explore Values
        [Header("Explore Values")]
        public int currentValue;

        // Internal Values
        private int _interpolationStartValue;

        #region Setters

        /// <summary>
        /// Always writes and requests a state change, even when the value is unchanged, unlike the
        /// string setters that return early on equal values.
        /// </summary>
        private void SetValue(IntValue value, bool signalChange) {
            currentValue = value.value;
            RequestStateChange();

            if (signalChange)
                SignalChange(value);
        }

        #endregion

        #region Create Mode

        /// <summary>
        /// Defaults, min and max are each signalled before the current value so listeners know the
        /// limits before the first value arrives.
        /// </summary>
        public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context) {
            base.InitializeDefaultValuesForGuide(data, context);

            defaultValue = ParameterUtility.GetFieldValue<int>(data, DEFAULT_VALUE_FIELD_NAME);
            minValue = ParameterUtility.GetFieldValue<int>(data, MIN_VALUE_FIELD_NAME);
            maxValue = ParameterUtility.GetFieldValue<int>(data, MAX_VALUE_FIELD_NAME);

            // Seeds the fade start so a later interpolation begins from the default rather than
            // zero.
            _interpolationStartValue = defaultValue;

            SignalChange(IntValue.Default(defaultValue));
            SignalChange(IntValue.Min(minValue));
            SignalChange(IntValue.Max(maxValue));

            // Signals the current value too, so every listener sees the initial state.
            SetValue(IntValue.Current(defaultValue, ChangeType.INITIALIZATION_VALUE), true);
        }

        #endregion

        #region Scenario Mode

        /// <summary>
        /// The scenario start value replaces the default and becomes the fade start.
        /// </summary>
        public override void InitializeScenarioValuesForGuide(ScenarioActionData data) {
            base.InitializeScenarioValuesForGuide(data);

            int startValue = ParameterUtility.GetStartValue<int>(data);
            defaultValue = startValue;
            _interpolationStartValue = startValue;

            IntValue value = IntValue.Current(startValue, ChangeType.INITIALIZATION_VALUE);
            SetValue(value, true);
        }

        /// <summary>
        /// Re-sends the held value tagged as a scenario value without changing it.
        /// </summary>
        public override void OnScenarioStartForGuide(ScenarioActionData data) {
            base.OnScenarioStartForGuide(data);

            IntValue value = IntValue.Current(currentValue, ChangeType.SCENARIO_VALUE);
            SignalChange(value);
        }

        /// <summary>
        /// With duration zero the end value is used at once, which also avoids dividing by zero.
        /// </summary>
        protected override void OnScenarioStarting(ScenarioAction action) {
            base.OnScenarioStarting(action);

            int startValue = ParameterUtility.GetStartValue<int>(action.data);
            int endValue = ParameterUtility.GetEndValue<int>(action.data);

            int valueToSet;
            if (action.data.duration == 0) {
                valueToSet = endValue;
            } else {
                float totalDuration = action.data.duration;
                float currentTime = action.currentActionTime;
                // Fraction of the action elapsed, e.g. 2.5 s of a 10 s action gives 0.25.
                float t = currentTime / totalDuration;

                // Mathf.Lerp clamps t to 0..1, so overrun time holds at the end value. Example: 0
                // to 10 at t 0.25 gives 2.5, which rounds to 2 because Unity rounds halves to
                // even.
                valueToSet = Mathf.RoundToInt(Mathf.Lerp(startValue, endValue, t));
            }

            IntValue value = IntValue.Current(valueToSet, ChangeType.INTERPOLATION_VALUE);
            SetValue(value, true);
        }

        /// <summary>
        /// Fades from the value held when the last action finished, not from a start value in the
        /// action data.
        /// </summary>
        protected override void OnUpdateFromCondition(ConditionAction action) {
            base.OnUpdateFromCondition(action);

            int newEndValue = ParameterUtility.GetNewEndValue<int>(action.data);

            int valueToSet;
            if (action.data.duration == 0) {
                valueToSet = newEndValue;
            } else {
                float totalDuration = action.data.duration;
                float currentTime = action.currentActionTime;
                float t = currentTime / totalDuration;

                valueToSet = Mathf.RoundToInt(Mathf.Lerp(_interpolationStartValue, newEndValue, t));
            }

            // The action owner is passed along so the change is credited to that participant.
            IntValue value = IntValue.Current(valueToSet, ChangeType.INTERPOLATION_VALUE, action.ownerActorNumber);
            SetValue(value, true);
        }

        #endregion

        #region Messaging

        /// <summary>
        /// Applies a field change sent by another participant. Unreadable values are dropped with a
        /// warning, and unknown field names are ignored.
        /// </summary>
        public override void OnValueUpdateReceivedForExplore(ChangeInfo change) {
            base.OnValueUpdateReceivedForExplore(change);

            if (!JValueUtility.TryGetValue(change.value, out int newValue)) {
                Debug.LogWarning("Failed to get new value for " + title + " on value update received.");
                return;
            }

            switch (change.fieldName) {
                case DEFAULT_VALUE_FIELD_NAME:
                    defaultValue = newValue;
                    return;
                case MIN_VALUE_FIELD_NAME:
                    minValue = newValue;
                    return;
                case MAX_VALUE_FIELD_NAME:
                    maxValue = newValue;
                    return;
                case CURRENT_VALUE_FIELD_NAME:
                    IntValue value = IntValue.Current(newValue, change.changeType, change.ownerActorNumber);
                    // Not re-signalled, so a received update is not echoed back to the network.
                    SetValue(value, false);
                    return;
            }
        }

        #endregion

        #region Saving and Loading

        public override void AddFieldsToJson(JObject json) {
            base.AddFieldsToJson(json);

            json[DEFAULT_VALUE_FIELD_NAME] = defaultValue;
            json[MIN_VALUE_FIELD_NAME] = minValue;
            json[MAX_VALUE_FIELD_NAME] = maxValue;
            // Type tag written with the saved fields; the knob writes 0 and the button and lever
            // write 3.
            json[DATA_TYPE_FIELD_NAME] = (int)ParameterDataType.INT;
        }

        #endregion

        #region Parameter Logic

        protected override void OnUpdateDefaultBehaviourForGuide(JValue newValue) {
            base.OnUpdateDefaultBehaviourForGuide(newValue);

            if (!JValueUtility.TryGetValue(newValue, out int intValue)) {
                Debug.LogWarning("Failed to get new value for " + title + " on updating default behaviour.");
                return;
            }

            defaultValue = intValue;
        }

        /// <summary>
        /// Same fade as a conditional update, but the target comes from the fallback action data.
        /// </summary>
        protected override void OnUpdateFromResetToDefaultValue(FallbackAction action) {
            base.OnUpdateFromResetToDefaultValue(action);

            int newEndValue = ParameterUtility.GetNewEndValue<int>(action.data);

            int valueToSet;
            if (action.data.duration == 0) {
                valueToSet = newEndValue;
            } else {
                float totalDuration = action.data.duration;
                float currentTime = action.currentActionTime;
                float t = currentTime / totalDuration;

                valueToSet = Mathf.RoundToInt(Mathf.Lerp(_interpolationStartValue, newEndValue, t));
            }

            IntValue value = IntValue.Current(valueToSet, ChangeType.INTERPOLATION_VALUE, action.ownerActorNumber);
            SetValue(value, true);
        }

        /// <summary>
        /// A loaded value also becomes the fade start, so the next action fades from it.
        /// </summary>
        public override void LoadValue(JValue value, ChangeType type) {
            base.LoadValue(value, type);

            if (!JValueUtility.TryGetValue(value, out int intValue)) {
                Debug.LogWarning("Failed to load local value for " + title);
                return;
            }

            _interpolationStartValue = intValue;

            IntValue valueToSet = IntValue.Current(intValue, type, ControllerActorNumber);
            SetValue(valueToSet, true);
        }

        /// <summary>
        /// Restores the value from before a constraint intervened. It is not signalled, and it
        /// becomes the new fade start.
        /// </summary>
        protected override void OnResetFromConstraint(JValue previousValue) {
            base.OnResetFromConstraint(previousValue);

            if (!JValueUtility.TryGetValue(previousValue, out int intValue)) {
                Debug.LogWarning("Failed to reset from constraint for " + title);
                return;
            }

            _interpolationStartValue = intValue;

            IntValue valueToSet = IntValue.Current(intValue, ChangeType.USER_VALUE, ControllerActorNumber);
            SetValue(valueToSet, false);
        }

        /// <summary>
        /// Returns null for any field other than default, min or max.
        /// </summary>
        public override JValue GetCreateJValue(string fieldName) {
            switch (fieldName) {
                case DEFAULT_VALUE_FIELD_NAME:
                    return new JValue(defaultValue);
                case MIN_VALUE_FIELD_NAME:
                    return new JValue(minValue);
                case MAX_VALUE_FIELD_NAME:
                    return new JValue(maxValue);
                default:
                    return null;
            }
        }

        public override JValue GetCurrentJValue() {
            return new JValue(currentValue);
        }

        /// <summary>
        /// After any scripted, conditional or fallback action ends, the value it reached becomes
        /// the start of the next fade.
        /// </summary>
        protected override void OnScenarioActionFinished(ScenarioAction action) {
            base.OnScenarioActionFinished(action);

            _interpolationStartValue = currentValue;
        }

        protected override void OnConditionActionFinished(ConditionAction action) {
            base.OnConditionActionFinished(action);

            _interpolationStartValue = currentValue;
        }

        protected override void OnFallbackActionFinished(FallbackAction action) {
            base.OnFallbackActionFinished(action);

            _interpolationStartValue = currentValue;
        }

        #endregion

        #region Duplication

        /// <summary>
        /// The fade start is not copied, so a clone fades from zero until something sets it.
        /// </summary>
        public override ParameterInstance Clone() {
            IntegerInstance other = new IntegerInstance();

            other.title = title;
            other.defaultValue = defaultValue;
            other.minValue = minValue;
            other.maxValue = maxValue;
            other.currentValue = currentValue;

            return other;
        }

        #endregion
    }
}
