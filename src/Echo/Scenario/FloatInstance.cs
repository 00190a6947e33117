using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Numeric parameter whose value can move linearly from a start value to a target over an
    /// action's duration.
    /// </summary>
    [System.Serializable]
    public class FloatInstance : ParameterInstance
    {
        [Header("Create Values")]
        public float defaultValue;
        public float minValue;
        public float maxValue;

        
        [Header("Explore Values")]
        public float currentValue;
        
        /// <summary>
        /// Start point for condition and reset interpolation; re-captured from currentValue
        /// whenever an action finishes.
        /// </summary>
        private float _interpolationStartValue;

        /// <summary>
        /// Unlike the string types there is no equality check, so every call requests a state
        /// change and may signal a repeat.
        /// </summary>
        private void SetValue(FloatValue value, bool signalChange)
        {
            currentValue = value.value;
            RequestStateChange();
            
            if (signalChange)
            {
                SignalChange(value);
            }
        }

        public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context)
        {
            base.InitializeDefaultValuesForGuide(data, context);
            
            defaultValue = ParameterUtility.GetFieldValue<float>(data, DEFAULT_VALUE_FIELD_NAME);
            minValue = ParameterUtility.GetFieldValue<float>(data, MIN_VALUE_FIELD_NAME);
            maxValue = ParameterUtility.GetFieldValue<float>(data, MAX_VALUE_FIELD_NAME);

            // Interpolation starts from the default until a scenario value replaces it.
            _interpolationStartValue = defaultValue;
            
            SignalChange(FloatValue.Default(defaultValue));
            SignalChange(FloatValue.Min(minValue));
            SignalChange(FloatValue.Max(maxValue));

            // Min and max are signalled before the current value.
            SetValue(FloatValue.Current(defaultValue, ChangeType.INITIALIZATION_VALUE, 1), true);
        }

        public override void InitializeScenarioValuesForGuide(ScenarioActionData data)
        {
            base.InitializeScenarioValuesForGuide(data);
            
            float value = ParameterUtility.GetStartValue<float>(data);
            defaultValue = value;
            _interpolationStartValue = value;

            FloatValue floatValue = FloatValue.Current(value, ChangeType.INITIALIZATION_VALUE, 1);
            SetValue(floatValue, true);
        }

        public override void OnScenarioStartForGuide(ScenarioActionData data)
        {
            base.OnScenarioStartForGuide(data);
            
            FloatValue value = FloatValue.Current(currentValue, ChangeType.SCENARIO_VALUE, 1);
            SignalChange(value);
        }

        protected override void OnScenarioStarting(ScenarioAction action)
        {
            base.OnScenarioStarting(action);
            
            // Scenario actions interpolate between the action's own start and end values, not the
            // stored start value.
            float startValue = ParameterUtility.GetStartValue<float>(action.data);
            float endValue = ParameterUtility.GetEndValue<float>(action.data);

            float newValue; 
            // A zero duration jumps straight to the end value instead of dividing by zero.
            if (action.data.duration != 0)
            {
                float duration = action.data.duration;
                // Example: 1.5 s into a 3 s action from 10 to 20 gives t 0.5 and value 15;
                // Mathf.Lerp clamps t to 0..1, so time past the duration stays at 20.
                float interpolationTime = action.currentActionTime / duration;
                newValue = Mathf.Lerp(startValue, endValue, interpolationTime);
            }
            else
            {
                newValue = endValue;
            }

            FloatValue value = FloatValue.Current(newValue, ChangeType.INTERPOLATION_VALUE, 1);
            
            SetValue(value, true);
        }

        protected override void OnUpdateFromCondition(ConditionAction action)
        {
            base.OnUpdateFromCondition(action);
            
            float newEndValue = ParameterUtility.GetNewEndValue<float>(action.data);
            float newValue;
            
            if (action.data.duration != 0)
            {
                float duration = action.data.duration;
                float interpolationTime = action.currentActionTime / duration;
                // Condition changes start from the value captured when the last action finished,
                // so chained actions continue smoothly.
                newValue = Mathf.Lerp(_interpolationStartValue, newEndValue, interpolationTime);
            }
            else
            {
                newValue = newEndValue;
            }

            // Always tagged as interpolation, even for a zero duration or a local action.
            FloatValue value = FloatValue.Current(newValue, ChangeType.INTERPOLATION_VALUE, action.ownerActorNumber);
            
            SetValue(value, true);
        }

        public override void OnValueUpdateReceivedForExplore(ChangeInfo change)
        {
            base.OnValueUpdateReceivedForExplore(change);
            
            if (!JValueUtility.TryGetValue(change.value, out float newValue))
            {
                Debug.LogWarning($"Failed to get new value for {title} on value update received.");
                return;
            }
            
            // Min, max and default may arrive independently; currentValue is not clamped to the
            // new range.
            switch (change.fieldName)
            {
                case DEFAULT_VALUE_FIELD_NAME:
                    defaultValue = newValue;
                    break;
                case MIN_VALUE_FIELD_NAME:
                    minValue = newValue;
                    break;
                case MAX_VALUE_FIELD_NAME:
                    maxValue = newValue;
                    break;
                case CURRENT_VALUE_FIELD_NAME:
                    FloatValue value = FloatValue.Current(newValue, change.changeType, change.ownerActorNumber);
                    SetValue(value, false);
                    break;
            }
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            json[DEFAULT_VALUE_FIELD_NAME] = defaultValue;
            json[MIN_VALUE_FIELD_NAME] = minValue;
            json[MAX_VALUE_FIELD_NAME] = maxValue;
            json[DATA_TYPE_FIELD_NAME] = (int)ParameterDataType.FLOAT;
        }

        protected override void OnUpdateDefaultBehaviourForGuide(JValue newValue)
        {
            base.OnUpdateDefaultBehaviourForGuide(newValue);
            
            if (!JValueUtility.TryGetValue(newValue, out float newDefaultValue))
            {
                Debug.LogWarning($"Failed to get new value for {title} on updating default behaviour.");
                return;
            }

            defaultValue = newDefaultValue;
        }

        protected override void OnUpdateFromResetToDefaultValue(FallbackAction action)
        {
            base.OnUpdateFromResetToDefaultValue(action);
            
            float endValue = ParameterUtility.GetNewEndValue<float>(action.data);
            
            float newValue; 
            // Positive infinity at either end skips interpolation, since Lerp toward it would give
            // infinity or NaN; the end value is used directly.
            if (action.data.duration != 0 && !float.IsPositiveInfinity(_interpolationStartValue) && !float.IsPositiveInfinity(endValue))
            {
                float duration = action.data.duration;
                float interpolationTime = action.currentActionTime / duration;
                newValue = Mathf.Lerp(_interpolationStartValue, endValue, interpolationTime);
            }
            else
            {
                newValue = endValue;
            }

            FloatValue value = FloatValue.Current(newValue, ChangeType.INTERPOLATION_VALUE, action.ownerActorNumber);
            
            SetValue(value, true);
        }
        
        public override void LoadValue(JValue value, ChangeType type)
        {
            base.LoadValue(value, type);
            
            if (!JValueUtility.TryGetValue(value, out float floatValue))
            {
                Debug.LogWarning($"Failed to load local value for {title}");
                return;
            }
            
            // The loaded value becomes the start for later interpolation.
            _interpolationStartValue = floatValue;
            
            FloatValue floatValueData = FloatValue.Current(floatValue, type, ControllerActorNumber);
            SetValue(floatValueData, true);
        }
        
        protected override void OnResetFromConstraint(JValue previousValue)
        {
            base.OnResetFromConstraint(previousValue);
            
            if (!JValueUtility.TryGetValue(previousValue, out float floatValue))
            {
                Debug.LogWarning($"Failed to reset from constraint for {title}");
                return;
            }
            
            _interpolationStartValue = floatValue;
            
            // A constraint reset restores the previous value as a user value without signalling it
            // back.
            FloatValue floatValueData = FloatValue.Current(floatValue, ChangeType.USER_VALUE, ControllerActorNumber);
            SetValue(floatValueData, false);
        }

        public override JValue GetCreateJValue(string fieldName)
        {
            switch (fieldName)
            {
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

        public override JValue GetCurrentJValue()
        {
            return new JValue(currentValue);
        }
        
        protected override void OnScenarioActionFinished(ScenarioAction action)
        {
            base.OnScenarioActionFinished(action);
            // Captures where this action left off so the next condition or reset interpolates from
            // here.
            _interpolationStartValue = currentValue;
        }
        
        protected override void OnConditionActionFinished(ConditionAction action)
        {
            base.OnConditionActionFinished(action);
            _interpolationStartValue = currentValue;
        }

        protected override void OnFallbackActionFinished(FallbackAction action)
        {
            base.OnFallbackActionFinished(action);
            _interpolationStartValue = currentValue;
        }

        /// <summary>
        /// The interpolation start value is not copied; the clone's stays at zero until
        /// initialized.
        /// </summary>
        public override ParameterInstance Clone()
        {
            return new FloatInstance()
            {
                title = this.title,
                defaultValue = this.defaultValue,
                minValue = this.minValue,
                maxValue = this.maxValue,
                currentValue = this.currentValue
            };
        }
    }
}
