using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Button parameter holding a string state; only a change from "Held" to "Released" can be
    /// reported as a canceled change.
    /// </summary>
    [System.Serializable]
    public class ButtonInstance : ParameterInstance
    {
        [Header("Create Values")]
        public string defaultValue = "Released";

        [Header("Explore Values")]
        public string currentValue;
        
        /// <summary>
        /// Applies a button value; repeated values are ignored so no duplicate change is signalled.
        /// </summary>
        public void SetValue(ButtonValue value, bool signalChange)
        {
            string newValue = value.value;
            
            if (newValue == currentValue)
            {
                return;
            }
            
            // The cancel signal carries the old "Held" value and fires before currentValue is
            // overwritten; reordering would report "Released" instead.
            if (value.canCancelValueChange && newValue == "Released" && currentValue == "Held")
            {
                SignalCanceledValueChange(currentValue);
            }

            currentValue = newValue;
            
            // Explore-side updates pass false so a received value is not sent back out again.
            if (signalChange)
            {
                SignalChange(value);
            }
        }

        /// <summary>
        /// Reads the default from parameter data, then signals the default and current fields so
        /// both start out equal to it.
        /// </summary>
        public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context)
        {
            base.InitializeDefaultValuesForGuide(data, context);
            
            defaultValue = ParameterUtility.GetFieldValue<string>(data, DEFAULT_VALUE_FIELD_NAME);
            currentValue = defaultValue;
            
            SignalChange(ButtonValue.Default(defaultValue));
            // Actor number 1 is used for initialization and scenario values rather than a specific
            // owner.
            SignalChange(ButtonValue.Current(currentValue, ChangeType.INITIALIZATION_VALUE, 1));
        }

        public override void InitializeScenarioValuesForGuide(ScenarioActionData data)
        {
            base.InitializeScenarioValuesForGuide(data);
            
            // The scenario start value goes through SetValue, so it is only signalled when it
            // differs from the default.
            ButtonValue value = ButtonValue.Current(ParameterUtility.GetStartValue<string>(data), ChangeType.INITIALIZATION_VALUE, 1);
            SetValue(value, true);
        }
        
        public override void OnScenarioStartForGuide(ScenarioActionData data)
        {
            base.OnScenarioStartForGuide(data);
            
            // Re-signals the unchanged current value so participants see it tagged as a scenario
            // value at start.
            SignalChange(ButtonValue.Current(currentValue, ChangeType.SCENARIO_VALUE, 1));
        }

        protected override void OnUpdateFromCondition(ConditionAction action)
        {
            base.OnUpdateFromCondition(action);
            
            string newEndValue = ParameterUtility.GetNewEndValue<string>(action.data);
            // Local condition actions are tagged separately so receivers can tell a self-owned
            // change apart.
            ChangeType changeType = action.isLocal ? ChangeType.LOCAL_CONDITION_VALUE : ChangeType.CONDITION_VALUE;
            ButtonValue value = ButtonValue.Current(newEndValue, changeType, action.ownerActorNumber);
            
            SetValue(value, true);
        }

        public override void OnValueUpdateReceivedForGuide(ChangeInfo change)
        {
            base.OnValueUpdateReceivedForGuide(change);
            
            // An update whose value is not a string is logged and dropped, leaving the current
            // value unchanged.
            if (!JValueUtility.TryGetValue(change.value, out string newValue))
            {
                Debug.LogWarning($"Failed to get new value for {title} on value update received.");
                return;
            }

            ButtonValue value = ButtonValue.Current(newValue, change.changeType, change.ownerActorNumber);
            
            SetValue(value, true);
        }
        
        public override void OnValueUpdateReceivedForExplore(ChangeInfo change)
        {
            base.OnValueUpdateReceivedForExplore(change);
            
            if (!JValueUtility.TryGetValue(change.value, out string newValue))
            {
                Debug.LogWarning($"Failed to get new value for {title} on value update received.");
                return;
            }
            
            // Field names other than the default and current fields are ignored.
            switch (change.fieldName)
            {
                case DEFAULT_VALUE_FIELD_NAME:
                    defaultValue = newValue;
                    break;
                case CURRENT_VALUE_FIELD_NAME:
                    ButtonValue value = ButtonValue.Current(newValue, change.changeType, change.ownerActorNumber);
                    SetValue(value, false);
                    break;
            }
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            json[DEFAULT_VALUE_FIELD_NAME] = defaultValue;
            // Buttons export their states as text.
            json[DATA_TYPE_FIELD_NAME] = (int)ParameterDataType.STRING;
        }

        protected override void OnUpdateDefaultBehaviourForGuide(JValue newValue)
        {
            base.OnUpdateDefaultBehaviourForGuide(newValue);
            
            if (!JValueUtility.TryGetValue(newValue, out string newDefaultValue))
            {
                Debug.LogWarning($"Failed to get new value for {title} on updating default behaviour.");
                return;
            }

            defaultValue = newDefaultValue;
        }

        protected override void OnUpdateFromResetToDefaultValue(FallbackAction action)
        {
            base.OnUpdateFromResetToDefaultValue(action);
            
            // Resets are tagged as scenario values and use the fallback action's owner number.
            ButtonValue value = ButtonValue.Current(ParameterUtility.GetNewEndValue<string>(action.data), 
                ChangeType.SCENARIO_VALUE, action.ownerActorNumber);
            
            SetValue(value, true);
        }
        
        /// <summary>
        /// Calls the base method first, then logs an error without changing any value.
        /// </summary>
        public override void LoadValue(JValue value, ChangeType type)
        {
            // Device button parameters do not support local loading
            base.LoadValue(value, type);
            Debug.LogError("Loading local values is not supported for device button parameters.");
        }
        
        protected override void OnResetFromConstraint(JValue previousValue)
        {
            // Device button parameters do not support constraints 
            base.OnResetFromConstraint(previousValue);
            Debug.LogError("Resetting from constraint is not supported for device button parameters.");
        }

        public override JValue GetCurrentJValue()
        {
            return new JValue(currentValue);
        }

        /// <summary>
        /// Only the default field has a create-time value; every other field name yields null.
        /// </summary>
        public override JValue GetCreateJValue(string fieldName)
        {
            switch (fieldName)
            {
                case DEFAULT_VALUE_FIELD_NAME:
                    return new JValue(defaultValue);
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// The copy carries title and the two values only.
        /// </summary>
        public override ParameterInstance Clone()
        {
            return new ButtonInstance()
            {
                title = this.title,
                defaultValue = this.defaultValue,
                currentValue = this.currentValue
            };
        }
    }
}
