using System;
using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario 
{
    [Serializable]
    public class BooleanInstance : ParameterInstance 
    {
        [Header("Create Values")]
        public bool defaultValue;
        
        [Header("Explore Values")]
        public bool currentValue;

        /// <summary>
        /// Assigns the value and refreshes the component state first, then optionally broadcasts.
        /// Pass false when the value came from the network, to avoid echoing it back.
        /// </summary>
        public void SetValue(BooleanValue value, bool signalChange = true) 
        {
            currentValue = value.value;
            RequestStateChange();
            if (signalChange) 
            {
                SignalChange(value);
            }
        }

        #region Load Scenario Events

        public override void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context)
        {
            base.InitializeDefaultValuesForGuide(data, context);
            defaultValue = ParameterUtility.GetFieldValue<bool>(data, DEFAULT_VALUE_FIELD_NAME);
            // The default is broadcast before the current value, so receivers have the default
            // before the initial current value arrives.
            SignalChange(BooleanValue.Default(defaultValue));
            SetValue(BooleanValue.Current(defaultValue, ChangeType.INITIALIZATION_VALUE, 1), true);
        }

        public override void InitializeScenarioValuesForGuide(ScenarioActionData data) 
        {
            base.InitializeScenarioValuesForGuide(data);
            bool startValue = ParameterUtility.GetStartValue<bool>(data);
            // The scenario start value replaces the default, so fallbacks return to it.
            defaultValue = startValue;
            BooleanValue value = BooleanValue.Current(startValue, ChangeType.INITIALIZATION_VALUE, 1);
            SetValue(value, true);
        }

        public override void OnScenarioStartForGuide(ScenarioActionData data) 
        {
            base.OnScenarioStartForGuide(data);
            BooleanValue value = BooleanValue.Current(currentValue, ChangeType.SCENARIO_VALUE, 1);
            SignalChange(value);
        }
        
        #endregion Load Scenario Events
        
        #region Parameter Action Events

        protected override void OnScenarioStarting(ScenarioAction action) 
        {
            base.OnScenarioStarting(action);
            bool newValue = ParameterUtility.GetEndValue<bool>(action.data);
            BooleanValue value = BooleanValue.Current(newValue, ChangeType.SCENARIO_VALUE, 1);
            SetValue(value, true);
        }

        protected override void OnUpdateFromCondition(ConditionAction action) 
        {
            base.OnUpdateFromCondition(action);
            bool newValue = ParameterUtility.GetNewEndValue<bool>(action.data);
            ChangeType type = action.isLocal ? ChangeType.LOCAL_VALUE : ChangeType.USER_VALUE;
            BooleanValue value = BooleanValue.Current(newValue, type, action.ownerActorNumber);
            SetValue(value, true);
        }
        
        #endregion Parameter Action Events

        #region Handling Live Performance Events

        public override void OnValueUpdateReceivedForGuide(ChangeInfo change) 
        {
            base.OnValueUpdateReceivedForGuide(change);
            if (!JValueUtility.TryGetValue(change.value, out bool value)) 
            {
                Debug.LogWarning($"Failed to get new value for {title} on value update received.");
                return;
            }
            BooleanValue newValue = BooleanValue.Current(value, change.changeType, change.ownerActorNumber);
            SetValue(newValue, true);
        }

        public override void OnValueUpdateReceivedForExplore(ChangeInfo change) 
        {
            base.OnValueUpdateReceivedForExplore(change);

            if (!JValueUtility.TryGetValue(change.value, out bool newValue)) 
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
                    BooleanValue value = BooleanValue.Current(newValue, change.changeType, change.ownerActorNumber);
                    // Not rebroadcast, because this update already came from the network.
                    SetValue(value, false);
                    break;
            }
        }
        
        #endregion Handling Live Performance Events

        #region Misc JSON

        public override void AddFieldsToJson(JObject json) 
        {
            base.AddFieldsToJson(json);
            json[DEFAULT_VALUE_FIELD_NAME] = defaultValue;
            json[DATA_TYPE_FIELD_NAME] = (int) ParameterDataType.BOOLEAN;
        }

        #endregion Misc JSON

        #region Misc Events

        protected override void OnUpdateDefaultBehaviourForGuide(JValue newValue) 
        {
            base.OnUpdateDefaultBehaviourForGuide(newValue);
            if (!JValueUtility.TryGetValue(newValue, out bool value)) 
            {
                Debug.LogWarning($"Failed to get new value for {title} on updating default behaviour.");
                return;
            }

            defaultValue = value;
        }

        protected override void OnUpdateFromResetToDefaultValue(FallbackAction action) 
        {
            base.OnUpdateFromResetToDefaultValue(action);
            bool newValue = ParameterUtility.GetNewEndValue<bool>(action.data);
            // The reset is signalled as a scenario value, using the owner captured when the
            // fallback was loaded.
            BooleanValue value = BooleanValue.Current(newValue, ChangeType.SCENARIO_VALUE, action.ownerActorNumber);
            SetValue(value, true);
        }

        public override void LoadValue(JValue value, ChangeType type) 
        {
            // The base logs and returns on non-value change types, but this override still applies
            // the value afterwards.
            base.LoadValue(value, type);
            
            if (!JValueUtility.TryGetValue(value, out bool newValue)) 
            {
                Debug.LogWarning($"Failed to load local value for {title}");
                return;
            }
            
            BooleanValue booleanValue = BooleanValue.Current(newValue, type, ControllerActorNumber);
            SetValue(booleanValue, true);
        }

        protected override void OnResetFromConstraint(JValue previousValue) 
        {
            base.OnResetFromConstraint(previousValue);
            if (!JValueUtility.TryGetValue(previousValue, out bool previousBoolean)) 
            {
                Debug.LogWarning($"Failed to get previous value for {title} on reset from constraint.");
                return;
            }
            
            BooleanValue value = BooleanValue.Current(previousBoolean, ChangeType.USER_VALUE, ControllerActorNumber);
            // The rollback is applied locally and not broadcast, because HandleValueChange raises
            // the change event itself.
            SetValue(value, false);
        }
        
        #endregion Misc Events

        #region State & Clone Methods
        
        public override JValue GetCreateJValue(string fieldName) 
        {
            switch(fieldName) 
            {
                case DEFAULT_VALUE_FIELD_NAME:
                    return new JValue(defaultValue);
                
                default:
                    return null;
            }
        }
        public override JValue GetCurrentJValue() => new JValue(currentValue);
        
        public override ParameterInstance Clone() {
            return new BooleanInstance {
                title = title,
                defaultValue = defaultValue,
                currentValue = currentValue
            };
        }
        #endregion State & Clone Methods
    }
}
