using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Navigation parameter whose listeners are told about every value arriving from scenario,
    /// condition, reset or network.
    /// </summary>
    [System.Serializable]
    public class ElementNavigationInstance : ParameterInstance
    {
        public delegate void NavigationManuallyChangedHandler(string newValue);
        /// <summary>
        /// Raised before SetValue and even when the value equals the current one, so listeners can
        /// receive repeats.
        /// </summary>
        public event NavigationManuallyChangedHandler ManuallyChanged;
        
        [Header("Create Values")] public string defaultValue;

        [Header("Explore Values")]
        public string currentValue;

        /// <summary>
        /// Repeated values are dropped without signalling.
        /// </summary>
        public void SetValue(StringValue value, bool signalChange = true)
        {
            if (value.value == currentValue)
            {
                return;
            }
            
            currentValue = value.value;

            if (signalChange)
            {
                SignalChange(value);
            }
        }

        public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context)
        {
            base.InitializeDefaultValuesForGuide(data, context);
            
            defaultValue = ParameterUtility.GetFieldValue<string>(data, DEFAULT_VALUE_FIELD_NAME);
            currentValue = defaultValue;
            
            SignalChange(StringValue.Default(defaultValue));
            SignalChange(StringValue.Current(currentValue, ChangeType.INITIALIZATION_VALUE, 1));
        }

        /// <summary>
        /// Unlike the button and collision types, the start value also replaces the default.
        /// </summary>
        public override void InitializeScenarioValuesForGuide(ScenarioActionData data)
        {
            base.InitializeScenarioValuesForGuide(data);
            
            string value = ParameterUtility.GetStartValue<string>(data);
            defaultValue = value;
            
            // Listeners hear the value before currentValue changes, so they can still read the old
            // value.
            ManuallyChanged?.Invoke(value);
            
            StringValue stringValue = StringValue.Current(value, ChangeType.INITIALIZATION_VALUE, 1);
            SetValue(stringValue, true);
        }
        
        public override void OnScenarioStartForGuide(ScenarioActionData data)
        {
            base.OnScenarioStartForGuide(data);
            
            StringValue value = StringValue.Current(currentValue, ChangeType.SCENARIO_VALUE, 1);
            SignalChange(value);
        }

        protected override void OnUpdateFromCondition(ConditionAction action)
        {
            base.OnUpdateFromCondition(action);
            
            string newEndValue = ParameterUtility.GetNewEndValue<string>(action.data);
            ChangeType changeType = action.isLocal ? ChangeType.LOCAL_CONDITION_VALUE : ChangeType.CONDITION_VALUE;
            
            // Raised for both local and remote condition actions.
            ManuallyChanged?.Invoke(newEndValue);
            
            StringValue value = StringValue.Current(newEndValue, changeType, action.ownerActorNumber);
            SetValue(value, true);
        }

        public override void OnValueUpdateReceivedForGuide(ChangeInfo change)
        {
            base.OnValueUpdateReceivedForGuide(change);
            
            if (!JValueUtility.TryGetValue(change.value, out string newValue))
            {
                Debug.LogWarning($"Failed to get new value for {title} on value update received.");
                return;
            }
            
            // Invoked after the string check, so an unreadable update never reaches listeners.
            ManuallyChanged?.Invoke(newValue);

            StringValue value = StringValue.Current(newValue, change.changeType, change.ownerActorNumber);
            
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
            
            switch (change.fieldName)
            {
                case DEFAULT_VALUE_FIELD_NAME:
                    defaultValue = newValue;
                    break;
                case CURRENT_VALUE_FIELD_NAME:
                    // Only current-value updates reach listeners; default-field updates do not.
                    ManuallyChanged?.Invoke(newValue);
                    
                    StringValue value = StringValue.Current(newValue, change.changeType, change.ownerActorNumber);
                    
                    // Not re-signalled because this update came from the network.
                    SetValue(value, false);
                    break;
            }
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            json[DEFAULT_VALUE_FIELD_NAME] = defaultValue;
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
            
            // The reset end value is announced to listeners before being applied.
            string newEndValue = ParameterUtility.GetNewEndValue<string>(action.data);
            
            ManuallyChanged?.Invoke(newEndValue);
            
            StringValue value = StringValue.Current(newEndValue,
                ChangeType.SCENARIO_VALUE, action.ownerActorNumber);
            
            SetValue(value, true);
        }

        /// <summary>
        /// Only the base method runs, plus an error log; no value is loaded.
        /// </summary>
        public override void LoadValue(JValue value, ChangeType type)
        {
            base.LoadValue(value, type);
            Debug.LogError("Loading local values is not supported for physical handle parameters.");
        }

        protected override void OnResetFromConstraint(JValue previousValue)
        {
            base.OnResetFromConstraint(previousValue);
            Debug.LogError("Resetting from constraint is not supported for physical handle parameters.");
        }

        public override JValue GetCurrentJValue()
        {
            return new JValue(currentValue);
        }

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
        /// Event subscribers are not copied to the clone.
        /// </summary>
        public override ParameterInstance Clone()
        {
            return new ElementNavigationInstance()
            {
                title = this.title,
                defaultValue = this.defaultValue,
                currentValue = this.currentValue
            };
        }
    }
}
