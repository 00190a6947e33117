using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Collision parameter holding a string state, "None" until data supplies a default.
    /// </summary>
    [System.Serializable]
    public class CollisionInstance : ParameterInstance
    {
        [Header("Create Values")]
        public string defaultValue = "None";
        
        [Header("Explore Values")] 
        public string currentValue;

        /// <summary>
        /// Equal values return early, so no change is signalled for a repeat.
        /// </summary>
        public void SetValue(StringValue value, bool signalChange)
        {
            if (value.value == currentValue)
            {
                return;
            }
            
            currentValue = value.value;

            // False is passed for received explore updates to avoid re-broadcasting them.
            if (signalChange)
            {
                SignalChange(value);
            }
        }

        /// <summary>
        /// Default and current start equal; both are signalled so every participant starts from the
        /// same state.
        /// </summary>
        public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context)
        {
            base.InitializeDefaultValuesForGuide(data, context);
            
            defaultValue = ParameterUtility.GetFieldValue<string>(data, DEFAULT_VALUE_FIELD_NAME);
            currentValue = defaultValue;
            
            SignalChange(StringValue.Default(defaultValue));
            // Initialization and scenario values use actor number 1 as owner.
            SignalChange(StringValue.Current(currentValue, ChangeType.INITIALIZATION_VALUE, 1));
        }

        public override void InitializeScenarioValuesForGuide(ScenarioActionData data)
        {
            base.InitializeScenarioValuesForGuide(data);
            
            // Goes through SetValue, so a start value equal to the default sends nothing.
            StringValue value = StringValue.Current(ParameterUtility.GetStartValue<string>(data), ChangeType.INITIALIZATION_VALUE, 1);
            SetValue(value, true);
        }
        
        public override void OnScenarioStartForGuide(ScenarioActionData data)
        {
            base.OnScenarioStartForGuide(data);
            
            // Re-signals the current value tagged as a scenario value when the scenario starts.
            SignalChange(StringValue.Current(currentValue, ChangeType.SCENARIO_VALUE, 1));
        }

        protected override void OnUpdateFromCondition(ConditionAction action)
        {
            base.OnUpdateFromCondition(action);
            
            string newEndValue = ParameterUtility.GetNewEndValue<string>(action.data);
            // Local condition actions get their own change type so a self-originated change can be
            // recognised.
            ChangeType changeType = action.isLocal ? ChangeType.LOCAL_CONDITION_VALUE : ChangeType.CONDITION_VALUE;
            StringValue value = StringValue.Current(newEndValue, changeType, action.ownerActorNumber);
            
            SetValue(value, true);
        }

        public override void OnValueUpdateReceivedForGuide(ChangeInfo change)
        {
            base.OnValueUpdateReceivedForGuide(change);
            
            // Non-string payloads are logged and ignored.
            if (!JValueUtility.TryGetValue(change.value, out string newValue))
            {
                Debug.LogWarning($"Failed to get new value for {title} on value update received.");
                return;
            }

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
            
            // Unrecognised field names are silently skipped.
            switch (change.fieldName)
            {
                case DEFAULT_VALUE_FIELD_NAME:
                    defaultValue = newValue;
                    break;
                case CURRENT_VALUE_FIELD_NAME:
                    StringValue value = StringValue.Current(newValue, change.changeType, change.ownerActorNumber);
                    SetValue(value, false);
                    break;
            }
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            json[DEFAULT_VALUE_FIELD_NAME] = defaultValue;
            json[DATA_TYPE_FIELD_NAME] = (int)ParameterDataType.STRING;
            // Collision values are exported as not configurable, unlike the other string
            // parameters here.
            json[CONFIGURABLE_FIELD_NAME] = false;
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
            
            // Resets use the fallback action's owner number and a scenario change type.
            StringValue value = StringValue.Current(ParameterUtility.GetNewEndValue<string>(action.data), 
                ChangeType.SCENARIO_VALUE, action.ownerActorNumber);
            
            SetValue(value, true);
        }
        
        /// <summary>
        /// Only the base method runs; the error log is the sole extra effect.
        /// </summary>
        public override void LoadValue(JValue value, ChangeType type)
        {
            // Collision parameters do not support local loading
            base.LoadValue(value, type);
            Debug.LogError("Loading local values is not supported for collision parameters.");
        }
        
        protected override void OnResetFromConstraint(JValue previousValue)
        {
            // Collision parameters do not support constraints 
            base.OnResetFromConstraint(previousValue);
            Debug.LogError("Resetting from constraints is not supported for collision parameters.");
        }
        
        public override JValue GetCurrentJValue()
        {
            return new JValue(currentValue);
        }

        /// <summary>
        /// Returns null for any field other than the default.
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
        
        public override ParameterInstance Clone()
        {
            return new CollisionInstance()
            {
                title = this.title,
                defaultValue = this.defaultValue,
                currentValue = this.currentValue
            };
        }
    }
}
