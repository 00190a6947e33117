using System;
using System.Collections.Generic;
using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    [Serializable]
    public abstract class ParameterInstance
    {
        public const string TITLE_FIELD_NAME = "title";
        public const string DEFAULT_VALUE_FIELD_NAME = "defaultValue";
        public const string CURRENT_VALUE_FIELD_NAME = "currentValue";
        public const string MIN_VALUE_FIELD_NAME = "minValue";
        public const string MAX_VALUE_FIELD_NAME = "maxValue";
        public const string START_VALUE_FIELD_NAME = "startValue";
        public const string END_VALUE_FIELD_NAME = "endValue";
        public const string DURATION_FIELD_NAME = "duration";
        public const string SPEED_FIELD_NAME = "speed";
        public const string DELAY_FIELD_NAME = "delay";
        public const string DATA_TYPE_FIELD_NAME = "dataType";
        public const string CONFIGURABLE_FIELD_NAME = "configurable";

        /// <summary>
        /// A single reused object: every Changed and CanceledValueChange raise clears and refills
        /// it, so a subscriber that keeps the reference will see it overwritten by the next signal.
        /// </summary>
        private readonly JObject _change = new JObject();

        [SerializeField] 
        protected string title;
        
        /// <summary>
        /// This parameters owner. Used by all clients to track what is the ultimate owner of the parameter change.
        /// </summary>
        public int ControllerActorNumber { get; set; } = -1;

        /// <summary>
        /// The action currently being applied to the parameter, if any.
        /// </summary>
        private ParameterAction _actionToApply;
        private ParameterComponentBase _component;
        
        /// <summary>
        /// This is to remember the default value of the parameter, in case the endValue gets reset when the scenario ends.
        /// </summary>
        private JValue _cachedDefaultJValue;

        /// <summary>
        /// This is to keep track of the last value that was published to the change observer.
        /// This way when a constraint is removed we can ensure that things are in the correct state.
        /// </summary>
        private JValue _lastSignaledValue;
        /// <summary>
        /// Snapshot taken in OnEvaluationFinished. It stays null until the first evaluation, and
        /// GetLastValueAfterEvaluation falls back to the live value in that case.
        /// </summary>
        private JValue _lastValueAfterEvaluation;

        /// <summary>
        /// The fallback duration taken from the last loaded condition action, used when resetting to the default value.
        /// </summary>
        private float _fallbackDuration;

        public abstract JValue GetCurrentJValue();
        public abstract JValue GetCreateJValue(string fieldName);
        public abstract ParameterInstance Clone();
        public event Action<JObject> Changed;
        public event Action<JObject> CanceledValueChange;
        
        public string Title => title;
        public bool IsPaused { get; private set; }
        /// <summary>
        /// This is important for the scenario evaluation. When a stop value update is called on the parameter
        /// then the evaluation should stop waiting for value update to be completed.
        /// </summary>
        public bool IsStopped { get; private set; }
        public bool IsLinked { get; private set; }
        public bool IsConstrained { get; private set; }
        public bool IsBusyActing => _actionToApply != null;
        public ParameterController Controller { get; private set; }
        public virtual bool AcceptsDuplicateValueAssignment => false;
        
        /// <summary>
        /// Update does nothing while there is no controller, or while the setting is paused or
        /// stopped. A stopped setting stays stopped until its default values are loaded again.
        /// </summary>
        public bool IsUpdateReady => Controller != ParameterController.UNDETIRMINED && !IsPaused && !IsStopped;
        

        #region Lifecycle Methods

        /// <summary>
        /// The component must already be assigned (FromInteractableComponent sets it), otherwise
        /// this call throws. The instance is set on the component before the state request so the
        /// component reads this instance.
        /// </summary>
        public void Link(ParameterController controller)
        {
            _component.SetInstance(this);
            _component.OnChangeStateRequest();
            _component.OnLinkedToInstance(controller);
            IsLinked = true;
        }

        public void UnLink()
        {
            _component.OnBeforeUnlinkFromInstance();
            _component.ResetInstance();
            IsLinked = false;
        }
        
        public void Update()
        {
            if (!IsUpdateReady) 
            {
                return;
            }

            UpdateParameterAction();
        }

        /// <summary>
        /// Order per frame: advance the timer, apply the value, then check the life cycle. The life
        /// cycle step may delete the action and load a fallback, which then starts on the next
        /// frame.
        /// </summary>
        private void UpdateParameterAction()
        {
            if (_actionToApply == null) 
            {
                return;
            }

            UpdateActionTime();

            // While delayed or canceled, only the timers advance. A canceled user action is still
            // routed through the life cycle so that its cancellation reset runs.
            if (!_actionToApply.IsDelayed && !_actionToApply.IsCanceled) 
            {
                ApplyAction();
            } 
            
            UpdateActionLifeCycle();
        }

        private void ApplyAction()
        {
            switch (_actionToApply)
            {
                case ScenarioAction scenarioAction:
                    OnScenarioStarting(scenarioAction);
                    break;

                // UserAction goes through the same condition handler, which suggests it derives
                // from ConditionAction. This case must stay before the ConditionAction case, or
                // that case would catch user actions first.
                case UserAction userAction:
                    OnUpdateFromCondition(userAction);
                    break;

                case ConditionAction conditionAction:
                    OnUpdateFromCondition(conditionAction);
                    break;

                case FallbackAction fallbackAction:
                    OnUpdateFromResetToDefaultValue(fallbackAction);
                    break;

                default: return;
            }
        }

        private void UpdateActionTime()
        {
            switch (_actionToApply)
            {
                case ScenarioAction scenarioAction:
                    UpdateScenarioActionTime(scenarioAction);
                    break;
                
                case UserAction userAction:
                    UpdateConditionActionTime(userAction);
                    break;

                case ConditionAction conditionAction:
                    UpdateConditionActionTime(conditionAction);
                    break;

                case FallbackAction fallbackAction:
                    UpdateFallbackActionTime(fallbackAction);
                    break;

                default: return;
            }
        }

        private void UpdateActionLifeCycle()
        {
            switch (_actionToApply)
            {
                case ScenarioAction scenarioAction:
                    UpdateScenarioActionLifeCycle(scenarioAction);
                    break;
                
                // The UserAction case is placed before ConditionAction here for the same reason as
                // in ApplyAction.
                case UserAction userAction:
                    UpdateConditionActionLifeCycle(userAction);
                    break;

                case ConditionAction conditionAction:
                    UpdateConditionActionLifeCycle(conditionAction);
                    break;

                case FallbackAction fallbackAction:
                    UpdateFallbackActionLifeCycle(fallbackAction);
                    break;

                default: return;
            }
        }

        /// <summary>
        /// Without a linked component there is nothing to refresh, so the request is dropped.
        /// </summary>
        protected void RequestStateChange() 
        {
            if (IsLinked) 
            {
                _component.OnChangeStateRequest();
            }
        }

        #endregion Lifecycle Methods
        
        #region Initialisation

        public virtual void InitializeDefaultValuesForGuide(ParameterData data, ScenarioLoadContext context) 
        {
            Controller = context.ParameterController;
            // Guide initialisation always sets the owner to actor 1, the same actor number the
            // guide-side value signals use.
            ControllerActorNumber = ParameterData.GUIDE_CONTROLLER_ACTOR_NUMBER;
            IsStopped = false;
            IsPaused = false;
            // Throws if the data has no defaultValue field. If the value is not a JValue, the cast
            // yields null and SetDefaultValue then throws.
            JValue defaultJValue = data.fields.Property(DEFAULT_VALUE_FIELD_NAME).Value as JValue;
            SetDefaultValue(defaultJValue);
        }
        
        public virtual void InitializeDefaultValuesForExplore(int controllerActorNumber) 
        {
            Controller = ParameterController.EXPLORE;
            ControllerActorNumber = controllerActorNumber;
        }

        public virtual void InitializeScenarioValuesForGuide(ScenarioActionData data) 
        {
            SetDefaultValue(data.startValue);
        }

        public virtual void OnScenarioStartForGuide(ScenarioActionData data)
        {
            SignalChange(CURRENT_VALUE_FIELD_NAME, ChangeType.SCENARIO_ACTION, data);
        }
        
        #endregion Initialisation
        
        #region Parameter Action Loading
        
        protected virtual void OnScenarioStarting(ScenarioAction action) { }
        public void SignalConditionActionLoad(ConditionActionData data, ActionLoadContext context) 
        {
            ChangeType type = context.isUserAction ? ChangeType.USER_ACTION : ChangeType.CONDITION_ACTION;
            ConditionActionValue value = ConditionActionValue.Current(data, type, context.ownerActorNumber); 
            SignalChange(value);
        }
        public void SignalFallbackActionLoad(FallbackActionData data, int ownerActorNumber)
        {
            FallbackActionValue value = FallbackActionValue.Current(data, ownerActorNumber);
            SignalChange(value);
        }
        
        /// <summary>
        /// A user action replaces any current action. An identical user action that is already
        /// running is kept, so its timers are not restarted.
        /// </summary>
        public void LoadUserAction(ConditionActionData actionData) 
        {
            switch (_actionToApply)
            {
                case ScenarioAction scenarioAction:
                    DeleteAction(scenarioAction);
                    break;
                
                case UserAction userAction:
                    if (RelationUtility.AreConditionActionEqual(userAction.data, actionData)) 
                    {
                        return;
                    }
                    DeleteAction(userAction);
                    break;
                
                case ConditionAction conditionAction:
                    DeleteAction(conditionAction);
                    break;
                
                case FallbackAction fallbackAction:
                    DeleteAction(fallbackAction);
                    break;
            }

            Debug.Log($"[Parameter] Loading user action to [interactable:{actionData.interactableTitle}, parameter:{title}, value: {actionData.newEndValue}].");
            // A fresh user change clears any constraint that is still active on the component.
            _component.ClearConstraint();
            _actionToApply = new UserAction {data = actionData};
            // The fallback duration is remembered so a later reset to default can use the same
            // timing.
            _fallbackDuration = actionData.GetRuntimeFallbackDuration();
        }

        /// <summary>
        /// A running user action takes priority, so a condition action loaded during it is ignored.
        /// An equal condition action that is already running is kept.
        /// </summary>
        public void LoadConditionAction(ConditionActionData actionData, bool isLocal) 
        {
            switch (_actionToApply)
            {
                case ScenarioAction scenarioAction:
                    DeleteAction(scenarioAction);
                    break;
                
                case UserAction:
                    return;
                
                case ConditionAction conditionAction:
                    if (RelationUtility.AreConditionActionEqual(conditionAction.data, actionData)) 
                    {
                        return;
                    }
                    DeleteAction(conditionAction);
                    break;
                
                case FallbackAction fallbackAction:
                    DeleteAction(fallbackAction);
                    break;
            }

            Debug.Log($"[Parameter] Loading condition action to [interactable:{actionData.interactableTitle}, parameter:{title}, waarde: {actionData.newEndValue}].");
            _actionToApply = new ConditionAction {
                data = actionData,
                isLocal = isLocal
            };
            _fallbackDuration = actionData.GetRuntimeFallbackDuration();
        }

        /// <summary>
        /// Overwrites whatever action is running without calling DeleteAction, so the finish hooks
        /// of the previous action never run.
        /// </summary>
        public void LoadScenarioAction(ScenarioActionData actionData) 
        {
            _actionToApply = new ScenarioAction {data = actionData};
            Debug.Log($"[Parameter] Starting {title} with scenario value {actionData.endValue}.");
        }
        
        /// <summary>
        /// Only a user action or an unequal fallback is deleted first. A running scenario or
        /// condition action is overwritten without its finish hook.
        /// </summary>
        public void LoadFallbackAction(FallbackActionData actionData) 
        {
            switch (_actionToApply)
            {
                case UserAction userAction:
                    DeleteAction(userAction);
                    break;
                    
                case FallbackAction fallbackAction:
                    if (RelationUtility.AreFallbackActionEqual(fallbackAction.data, actionData)) 
                    {
                        return;
                    }
                    DeleteAction(fallbackAction);
                    break;
            }

            _actionToApply = new FallbackAction {
                data = actionData,
                ownerActorNumber = ControllerActorNumber
            };
            
            Debug.Log($"[Parameter] Resetting {title} with {actionData}.");
        }

        public virtual void LoadValue(JValue value, ChangeType type) 
        {
            if (!ParameterUtility.IsValueChangeType(type)) 
            {
                Debug.LogWarning($"Loading value of type {type} that is not a value change type.");
                return;
            }

            SetDefaultValue(value);
        }
        
        #endregion Parameter Action Loading

        #region End Action / Value Update
        
        /// <summary>
        /// Only a running user action whose data matches can be canceled. The cancellation itself
        /// is acted on in the next UpdateConditionActionLifeCycle.
        /// </summary>
        public void CancelValueUpdate(ConditionActionData actionData) 
        {
            if (!(_actionToApply is UserAction userAction)) 
            {
                return;
            }

            if (!RelationUtility.AreConditionActionEqual(actionData, userAction.data)) 
            {
                return;
            }
			
            userAction.Cancel();
        }

        #endregion End Action / Value Update
        
        #region Parameter State (Live Performance only?)

        protected virtual void OnScenarioActionFinished(ScenarioAction action) 
        {
            SetDefaultValue(action.data.endValue);
        }
        protected virtual void OnConditionActionFinished(ConditionAction action) { }
        protected virtual void OnFallbackActionFinished(FallbackAction action) { }
        
        public void PauseValueUpdate() 
        {
            if (IsLinked) 
            {
                _component.OnPause();
            }
            IsPaused = true;
        }
			
        public void ContinueValueUpdate() 
        {
            if (IsLinked) 
            {
                _component.OnContinue();
            }
            IsPaused = false;
        }

        public void StopValueUpdate() 
        {
            if (IsLinked) 
            {
                _component.OnStop();
            }
            // Drops the current action without running DeleteAction, so neither the finish hooks
            // nor the cancellation reset run.
            _actionToApply = null;
            IsStopped = true;
        }
        #endregion Parameter State
        
        #region (Live Performance only?)
        protected void SignalChange(string fieldName, ChangeType type, object value) 
        {
            if (Controller == ParameterController.UNDETIRMINED) 
            {
                return;
            }

            if (ParameterUtility.IsValueChangeType(type)) 
            {
                HandleValueChange(fieldName, type, value);
            } 
            else 
            {
                RaiseChangeEvent(fieldName, type, value);
            }
        }

        protected void SignalChange<T>(IParameterValue<T> value) 
        {
            if (Controller == ParameterController.UNDETIRMINED) 
            {
                return;
            }

            if (ParameterUtility.IsValueChangeType(value.type)) 
            {
                HandleValueChange(value);
            } 
            else 
            {
                RaiseChangeEvent(value);
            }
        }

        private void HandleValueChange<T>(IParameterValue<T> value) 
        {
            // A constrained change rolls the value back to the last accepted value, but the event
            // is still raised. _lastSignaledValue is updated only for accepted changes, so it
            // always holds the last value that passed.
            IsConstrained = IsConstrainedByChange(value.type);
            
            if (IsConstrained) 
            {
                OnResetFromConstraint(_lastSignaledValue);
                RaiseChangeEvent(value);
            } 
            else 
            {
                _component.UpdateConstraint();
                RaiseChangeEvent(value);
                JValueUtility.SetValue(ref _lastSignaledValue, value.value);
            }
        }

        private void RaiseChangeEvent<T>(IParameterValue<T> value) 
        {
            _change.RemoveAll();
            // Only this overload adds ownerActorNumber. The string-based overload leaves it out.
            _change["ownerActorNumber"] = value.ownerActorNumber;
            _change["parameterTitle"] = title;
            _change["fieldName"] = value.fieldName;
            ChangeType valueType = value.type;
            _change["changeType"] = (int) valueType;
            
            T rawValue = value.value;
            
            if (ParameterUtility.IsValueChangeType(valueType)) 
            {
                _change["value"] = new JValue(rawValue);
            } 
            else if (ParameterUtility.IsActionChangeType(valueType)) 
            {
                // JObject.FromObject throws if the raw value serialises to something other than an
                // object, such as a primitive.
                _change["value"] = JObject.FromObject(rawValue);
            } 
            else 
            {
                Debug.LogError($"[Parameter] Invalid change type {valueType} for parameter {title}.");
                return;
            }
            
            Changed?.Invoke(_change);
        }

        private void HandleValueChange(string fieldName, ChangeType type, object value) 
        {
            IsConstrained = IsConstrainedByChange(type);
            
            if (IsConstrained) 
            {
                OnResetFromConstraint(_lastSignaledValue);
                RaiseChangeEvent(fieldName, type, value);
            } 
            else 
            {
                _component.UpdateConstraint();
                RaiseChangeEvent(fieldName, type, value);
                JValueUtility.SetValue(ref _lastSignaledValue, value);
            }
        }

        private bool IsConstrainedByChange(ChangeType type)
        {
            // Local and initialization values are never checked against the constraint.
            if (type == ChangeType.LOCAL_VALUE || type == ChangeType.INITIALIZATION_VALUE) 
            {
                return false;
            }
            
            return _component.EvaluateConstraint();
        }

        private void RaiseChangeEvent(string fieldName, ChangeType type, object value) 
        {
            _change.RemoveAll();
            _change["parameterTitle"] = title;
            _change["fieldName"] = fieldName;
            _change["changeType"] = (int) type;
            
            if (ParameterUtility.IsValueChangeType(type)) 
            {
                _change["value"] = new JValue(value);
            } 
            else if (ParameterUtility.IsActionChangeType(type)) 
            {
                _change["value"] = JObject.FromObject(value);
            }
            else 
            {
                Debug.LogError($"[Parameter] Invalid change type {type} for parameter {title}.");
                return;
            }
            
            Changed?.Invoke(_change);
        }

        #endregion (Live Performance only?)
        
        protected void SignalCanceledValueChange(object value) 
        {
            _change.RemoveAll();
            _change["parameterTitle"] = title;
            _change["fieldValue"] = new JValue(value);
            CanceledValueChange?.Invoke(_change);
        }

        #region Value & Action Change Updates

        public virtual void OnValueUpdateReceivedForGuide(ChangeInfo change) 
        {
            
        }

        public virtual void OnValueUpdateReceivedForExplore(ChangeInfo change) 
        {
            // Only the default the guide initializes moves the cached default. It also resets the
            // last accepted value to that default, so a later constraint rollback lands on it, and
            // (the defaults being loaded again) lets a stopped or paused setting play again.
            if (change.changeType == ChangeType.INITIALIZATION_VALUE && change.fieldName == DEFAULT_VALUE_FIELD_NAME) 
            {
                _cachedDefaultJValue = (JValue)change.value;
                _lastSignaledValue = new JValue(_cachedDefaultJValue);
                IsStopped = false;
                IsPaused = false;
            }
        }

        protected virtual void OnUpdateFromCondition(ConditionAction action) { }

        #region Resetting to default value

        /// <summary>
        /// Does nothing while any action is running, or when the current value already equals the
        /// default. Otherwise it broadcasts and then loads a fallback using the last recorded
        /// fallback duration.
        /// </summary>
        public void ResetToDefaultValue()
        {
            if (_actionToApply != null) 
            {
                return;
            }
            
            if (JValueUtility.CompareValues(GetCurrentJValue(), _cachedDefaultJValue, ComparisonOperator.EQUALS)) 
            {
                return;
            }

            FallbackActionData data = new FallbackActionData
            {
                duration = _fallbackDuration,
                newEndValue = _cachedDefaultJValue
            };
            SignalFallbackActionLoad(data, ControllerActorNumber);
            LoadFallbackAction(data);
        }
        
        /// <summary>
        /// The guide only drops the action. Guide players and explore clients fade back to the
        /// default. When the canceled action updates the default behaviour, the fade duration is 0.
        /// </summary>
        private void ResetFromCancellation(ConditionActionData actionData) 
        {
            switch (Controller) 
            {
                case ParameterController.GUIDE:
                    DeleteCurrentAction();
                    break;
                case ParameterController.GUIDE_PLAYER: 
                    ResetToDefaultBehaviour();
                    break;
                case ParameterController.EXPLORE: 
                    ResetToDefaultBehaviour();
                    break;
            }

            void ResetToDefaultBehaviour() {
                FallbackActionData data = new FallbackActionData 
                {
                    duration = actionData.updatesDefaultBehaviour ? 0 : _fallbackDuration,
                    newEndValue = _cachedDefaultJValue
                };
                SignalFallbackActionLoad(data, ControllerActorNumber);
                LoadFallbackAction(data);
            }
        }

        public void DeleteCurrentAction()
        {
            if (_actionToApply == null) 
            {
                return;
            }

            switch (_actionToApply)
            {
                case ScenarioAction scenarioAction:
                    DeleteAction(scenarioAction);
                    break;
                
                case UserAction userAction:
                    DeleteAction(userAction);
                    break;
                
                case ConditionAction conditionAction:
                    DeleteAction(conditionAction);
                    break;
                    
                case FallbackAction fallbackAction:
                    DeleteAction(fallbackAction);
                    break;
            }
        }

        #endregion Resetting to default value

        protected virtual void OnUpdateDefaultBehaviourForGuide(JValue newValue) { }
        protected virtual void OnUpdateFromResetToDefaultValue(FallbackAction action) { }
        protected virtual void OnResetFromConstraint(JValue previousValue) { }

        #endregion Value & Action Change Updates

        #region JSON Serialisation

        public virtual void AddFieldsToJson(JObject json) 
        {
            json[CONFIGURABLE_FIELD_NAME] = true;
        }

        public void OnEvaluationFinished() 
        {
            object clonedJValue = GetCurrentJValue().Value;
            JValueUtility.SetValue(ref _lastValueAfterEvaluation, clonedJValue);
        }
        public JValue GetLastValueAfterEvaluation() => _lastValueAfterEvaluation ?? GetCurrentJValue();

        #endregion JSON Serialisation
        
        #region Action Implementations
        
        private void UpdateScenarioActionTime(ScenarioAction scenarioAction) 
        {
            if (scenarioAction.IsDelayed) 
            {
                scenarioAction.currentDelayTime += Time.deltaTime;
            } 
            else 
            {
                scenarioAction.currentActionTime += Time.deltaTime;
            }
        }
        private void UpdateScenarioActionLifeCycle(ScenarioAction scenarioAction) 
        {
            if (scenarioAction.IsDelayed) 
            {
                return;
            }
            if (scenarioAction.IsFinished) 
            {
                DeleteAction(scenarioAction);
            }
        }
        
        private void UpdateConditionActionTime(ConditionAction conditionAction) 
        {
            if (conditionAction.IsDelayed) 
            {
                conditionAction.currentDelayTime += Time.deltaTime;
            } else 
            {
                conditionAction.currentActionTime += Time.deltaTime;
            }
        }
        private void UpdateConditionActionLifeCycle(ConditionAction conditionAction) 
        {
            if (conditionAction.IsDelayed) 
            {
                return;
            }
            if (!conditionAction.IsCanceled && !conditionAction.IsFinished) 
            {
                return;
            }

            // The value reached by the action becomes the new default, so the fallback that
            // follows keeps that value.
            if (conditionAction.data.updatesDefaultBehaviour) 
            {
                JValue currentValue = GetCurrentJValue();
                SetDefaultValue(currentValue);
            }
            
            // If the action was canceled, DeleteAction also starts the cancellation reset.
            DeleteAction(conditionAction);
        }
        
        private void UpdateFallbackActionTime(FallbackAction fallbackAction) 
        {
            fallbackAction.currentActionTime += Time.deltaTime;
        }
        /// <summary>
        /// The fallback timer never counts a delay, so delay is presumably never set on fallback
        /// data.
        /// </summary>
        private void UpdateFallbackActionLifeCycle(FallbackAction fallbackAction) 
        {
            if (fallbackAction.IsDelayed) 
            {
                return;
            }
            if (!fallbackAction.IsFinished) 
            {
                return;
            }
            
            DeleteAction(fallbackAction);
        }
        
        private void DeleteAction(ScenarioAction scenarioAction) 
        {
            Debug.Log($"[Parameter] {title} finished applying scenario value {scenarioAction.data.endValue}.");
            OnScenarioActionFinished(scenarioAction);
            _actionToApply = null;
        }
        private void DeleteAction(ConditionAction conditionAction) 
        {
            Debug.Log($"[Parameter] {title} finished applying request for value {conditionAction.data.newEndValue}.");
            OnConditionActionFinished(conditionAction);
            // The action is cleared before ResetFromCancellation, because LoadFallbackAction
            // checks the current action type.
            _actionToApply = null;
            
            if (conditionAction.IsCanceled) 
            {
                ResetFromCancellation(conditionAction.data);
            }
        }
        private void DeleteAction(FallbackAction fallbackAction) 
        {
            Debug.Log($"[Parameter] {title} finished resetting to default value {fallbackAction.data.newEndValue}.");
            // A fallback that finishes commits its end value as the new default.
            SetDefaultValue(fallbackAction.data.newEndValue);

            OnFallbackActionFinished(fallbackAction);
            _actionToApply = null;
        }
        
        #endregion Action Implementations
        
        #region Guide Event Handling
        
        private void SetDefaultValue(JValue newDefaultValue) 
        {
            // Only the raw value is copied into the cached JValue, not the caller's token. Throws
            // when given null.
            JValueUtility.SetValue(ref _cachedDefaultJValue, newDefaultValue.Value);
            OnUpdateDefaultBehaviourForGuide(_cachedDefaultJValue);
        }

        #endregion Guide Event Handling

        public static List<ParameterInstance> FromInteractableComponent(InteractableComponent component) 
        {
            ParameterComponentBase[] components = component.ParameterComponents;
            List<ParameterInstance> instances = new List<ParameterInstance>(components.Length);

            foreach (ParameterComponentBase parameterComponent in components) 
            {
                if (parameterComponent == null) 
                {
                    Debug.LogError("Missing parameter component on interactable " + component.name + ".", component);
                    continue;
                }
                // Each instance is a clone of the component's template, so runtime state never
                // touches the serialized base instance. A missing component is logged and skipped.
                ParameterInstance instance = parameterComponent.GetBaseInstance().Clone();
                instance._component = parameterComponent;
                instance.IsLinked = false;
                instances.Add(instance);
            }

            return instances;
        }
    }
}
