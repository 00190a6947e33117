/*
 * Holds the saved data and the runtime state for scenario interactables. InteractableContent and
 * InteractableData are plain serializable values with validity checks and deep copies.
 * InteractableInstance is built by FromComponent from an InteractableComponent and owns a list of
 * ParameterInstance objects. It passes lifecycle calls on to every parameter and sends incoming
 * changes and actions to one parameter, found by its title. It re-raises parameter events with its
 * own identifier added to the payload. One of the Initialize methods must run before
 * ReInitializeParametersForGuide or OnParameterUpdateReceivedForGuide, because those read the load
 * context it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Content part of an interactable: display fields plus the per-parameter data that
    /// GetDataFromInteractableContent looks up for each ParameterInstance.
    /// </summary>
    [Serializable]
    public struct InteractableContent
    {
        public string referenceId;
        public string title;
        public string imageFileName;
        public List<ParameterData> parameters;
        
        /// <summary>
        /// Returns whether the title and reference id are set.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(referenceId);
        }
        
        /// <summary>
        /// Copies each ParameterData through its own DeepCopy into a new list, so changes to the
        /// copy's parameters do not reach the source; the strings are immutable, so they are
        /// shared.
        /// </summary>
        public InteractableContent DeepCopy()
        {
            return new()
            {
                referenceId = referenceId,
                title = title,
                imageFileName = imageFileName,
                parameters = parameters.Select(parameter => parameter.DeepCopy()).ToList(),
            };
        }
    }
    
    /// <summary>
    /// Pairs an interactable identifier and model identifier with its content. Equality and hashing
    /// use only interactableIdentifier.
    /// </summary>
    [Serializable]
    public struct InteractableData : IEquatable<InteractableData>
    {
        public string interactableIdentifier;
        public string modelIdentifier;
        public InteractableContent interactableContent;
        
        /// <summary>
        /// Returns whether the identifier and the content are set.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(interactableIdentifier) && interactableContent.IsValid();
        }

        /// <summary>
        /// Scans the parameters in order and stops at the first one that ParameterUtility does not
        /// mark as generating user values. An empty list returns false, so no simulation is needed.
        /// </summary>
        public bool RequiresScenarioSimulation()
        {
            for (int i = 0; i < interactableContent.parameters.Count; i++)
            {
                if (!ParameterUtility.GeneratesUserValues(interactableContent.parameters[i]))
                {
                    return true;
                }
            }
            
            return false;
        }
        
        public InteractableData DeepCopy()
        {
            return new()
            {
                interactableIdentifier = interactableIdentifier,
                modelIdentifier = modelIdentifier,
                interactableContent = interactableContent.DeepCopy()
            };
        }
        
        /// <summary>
        /// Copies the identity and the descriptive fields of a default entry but starts with an
        /// empty parameters list, so scenario-specific parameter data can be added without touching
        /// the default entry.
        /// </summary>
        public static InteractableData CreateScenarioData(InteractableData defaultInteractableData)
        {
            return new()
            {
                interactableIdentifier = defaultInteractableData.interactableIdentifier,
                modelIdentifier = defaultInteractableData.modelIdentifier,
                interactableContent = new InteractableContent()
                {
                    referenceId = defaultInteractableData.interactableContent.referenceId,
                    title = defaultInteractableData.interactableContent.title,
                    imageFileName = defaultInteractableData.interactableContent.imageFileName,
                    parameters = new(),
                }
            };
        }

        /// <summary>
        /// Only the identifier is compared. Two entries with the same identifier but different
        /// content or model count as equal, for example in dictionary keys or Contains checks.
        /// </summary>
        public bool Equals(InteractableData other)
        {
            return interactableIdentifier == other.interactableIdentifier;
        }

        public override bool Equals(object obj)
        {
            return obj is InteractableData other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same single field that Equals compares, which keeps the two consistent.
            return HashCode.Combine(interactableIdentifier);
        }
    }
    
    [Serializable]
    public class InteractableInstance
    {
        /// <summary>
        /// Serialized fields are filled in the inspector; at runtime FromComponent copies them from
        /// the component's serialized instance.
        /// </summary>
        [SerializeField, GeneratableGuid, Header("Identification")] private string _interactableIdentifier;
        [SerializeField, ReferenceId, Header("Content")] private string _referenceId;
        [SerializeField] private string _title;
        [SerializeField] private string _imageFileName;
        
        public string Title => _title;
        public string ImageFileName => _imageFileName;
        public string ReferenceId => _referenceId;
        public string InteractableIdentifier => _interactableIdentifier;
        /// <summary>
        /// ToArray builds a new array on each call. Callers cannot add to or remove from the
        /// internal list, but the ParameterInstance objects themselves are shared.
        /// </summary>
        public ParameterInstance[] Parameters => _parameters.ToArray();

        /// <summary>
        /// Raised with the parameter's change object after OnParameterChanged has added
        /// interactableIdentifier to it.
        /// </summary>
        public event Action<JObject> ParameterChanged;
        public event Action<JObject> ParameterCanceledFieldChange;

        /// <summary>
        /// Filled by FromComponent; every broadcast and lookup in this class iterates this list.
        /// </summary>
        private List<ParameterInstance> _parameters = new();
        /// <summary>
        /// Set only in FromComponent; Link uses it to point the component back at this instance.
        /// </summary>
        private InteractableComponent _component;
        /// <summary>
        /// Stored by InitializeParametersForGuide and read later by ReInitializeParametersForGuide
        /// and by the session checks in OnParameterUpdateReceivedForGuide.
        /// </summary>
        private ScenarioLoadContext _scenarioLoadContext;
        
        
        /// <summary>
        /// Returns whether the identifier, reference id, title and image file name are set.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(_interactableIdentifier) && !string.IsNullOrEmpty(_referenceId) && !string.IsNullOrEmpty(_title) && !string.IsNullOrEmpty(_imageFileName);
        }

        /// <summary>
        /// Subscribes the change handler on every parameter. It adds the cancel handler only when
        /// the context reports a load without explores. A parameter gets default values only if
        /// matching data is found in the given content; otherwise its defaults stay as they were.
        /// </summary>
        public void InitializeParametersForGuide(InteractableData data, ScenarioLoadContext context)
        {
            _scenarioLoadContext = context;

            foreach (ParameterInstance param in _parameters)
            {
                // Set up callbacks.
                param.Changed += OnParameterChanged;

                if (_scenarioLoadContext.IsLoadedWithoutExplores)
                {
                    param.CanceledValueChange += OnParameterCanceledValueChange;
                }

                if (ParameterUtility.GetDataFromInteractableContent(param, data.interactableContent, out ParameterData paramData))
                {
                    // Set up default values.
                    param.InitializeDefaultValuesForGuide(paramData, context);
                }
            }
        }

        /// <summary>
        /// Reuses the context saved by InitializeParametersForGuide and adds no event handlers, so
        /// it is meant to run after that method. Each matched parameter gets its guide defaults
        /// again, and any running action is dropped.
        /// </summary>
        public void ReInitializeParametersForGuide(InteractableData data)
        {
            foreach (ParameterInstance param in _parameters)
            {
                if (ParameterUtility.GetDataFromInteractableContent(param, data.interactableContent, out ParameterData paramData))
                {
                    // Set up default values.
                    param.InitializeDefaultValuesForGuide(paramData, _scenarioLoadContext);
                    // Deleting the current action keeps an action started before the reset from
                    // continuing to change the value that was just reset.
                    param.DeleteCurrentAction();
                }
            }
        }


        /// <summary>
        /// Explore mode always subscribes both the change and the cancel handlers, and it gives
        /// every parameter defaults based on the controlling actor number instead of scenario
        /// content.
        /// </summary>
        public void InitializeParametersForExplore(int controllerActorNumber)
        {
            foreach (ParameterInstance param in _parameters)
            {
                // Set up callback.
                param.Changed += OnParameterChanged;
                param.CanceledValueChange += OnParameterCanceledValueChange;
                
                // Set default value.
                param.InitializeDefaultValuesForExplore(controllerActorNumber);
            }
        }
        
        /// <summary>
        /// A missing parameter title only logs a warning, so bad scenario data skips that entry
        /// instead of stopping the scenario start.
        /// </summary>
        public void InitializeScenarioParameterForGuide(ScenarioActionData dataPoint)
        {
            ParameterInstance param = GetParameter(dataPoint.parameterTitle);
            
            if (param == null)
            {
                Debug.LogWarning($"[Guide] Failed to find parameter {dataPoint.parameterTitle} on interactable {_title} during scenario start. Please check the scenario data.");
                return;
            }

            param.InitializeScenarioValuesForGuide(dataPoint);
        }
        
        
        /// <summary>
        /// Update function to update all parameters.
        /// </summary>
        public void Update()
        {
            foreach (ParameterInstance param in _parameters)
            {
                param.Update();
            }
        }

        public void PauseParameters()
        {
            foreach (ParameterInstance param in _parameters)
            {
                param.PauseValueUpdate();
            }
        }

        public void ContinueParameters()
        {
            foreach (ParameterInstance param in _parameters)
            {
                param.ContinueValueUpdate();
            }
        }
        
        public void StopParameters()
        {
            foreach (ParameterInstance param in _parameters)
            {
                param.StopValueUpdate();
            }
        }
        
        /// <summary>
        /// Runs a condition action on one parameter. It does nothing if the parameter rejects
        /// duplicate assignments and already holds newEndValue. For speed-based progress it
        /// rescales the action's duration from the current value through the ref argument. It then
        /// signals the load and loads the action with false as the second argument.
        /// </summary>
        public void OnConditionTrigger(ConditionActionData actionData, ActionLoadContext context)
        {
            // Update time point to align with time slider speed.
            ParameterInstance param = GetParameter(actionData.parameterTitle);
            if (param == null)
            {
                Debug.LogWarning($"[Guide] Failed to find parameter {actionData.parameterTitle} on interactable {_title} during condition trigger. Please check the condition data.");
                return;
            }
            
            JValue currentJValue = param.GetCurrentJValue();
            
            // If the parameter does not accept duplicate values, and the current value is the same as the new one, revert the event.
            if (!param.AcceptsDuplicateValueAssignment && JValueUtility.CompareValues(currentJValue, actionData.newEndValue, ComparisonOperator.EQUALS))
            {
                return;
            }
            
            // Time progression.
            if (actionData.progressType == (int)ParameterProgressType.SPEED_BASED)
            {
                // Adjust duration based on time slider speed.
                ScenarioUtility.BaseActionDurationOnSpeed(currentJValue, ref actionData);
            }
            
            // The signal is sent with the already adjusted actionData, so listeners see the same
            // duration that the parameter will run.
            param.SignalConditionActionLoad(actionData, context);
            // Call load condition action on the parameter with the updated time point.
            param.LoadConditionAction(actionData, false);
        }
        
        /// <summary>
        /// Like OnConditionTrigger, but a user action also gets its duration rescaled even when it
        /// is not speed-based. It is then loaded as a user action, while other actions load as
        /// condition actions with true as the second argument.
        /// </summary>
        public void OnUserConditionTrigger(ConditionActionData actionData, ActionLoadContext context)
        {
            // Update time point to align with time slider speed.
            ParameterInstance param = GetParameter(actionData.parameterTitle);
            if (param == null)
            {
                Debug.LogWarning($"[Guide] Failed to find parameter {actionData.parameterTitle} on interactable {_title} during condition trigger. Please check the condition data.");
                return;
            }
            
            JValue currentJValue = param.GetCurrentJValue();
            
            // If the parameter does not accept duplicate values, and the current value is the same as the new one, revert the event.
            if (!param.AcceptsDuplicateValueAssignment && JValueUtility.CompareValues(currentJValue, actionData.newEndValue, ComparisonOperator.EQUALS))
            {
                return;
            }
            
            // Time progression or immediate response to the user.
            if (actionData.progressType == (int)ParameterProgressType.SPEED_BASED || context.isUserAction)
            {
                // Adjust duration based on time slider speed.
                ScenarioUtility.BaseActionDurationOnSpeed(currentJValue, ref actionData);
            }
            
            param.SignalConditionActionLoad(actionData, context);
            // Call load condition action on the parameter with the updated time point.
            
            if (context.isUserAction)
            {
                param.LoadUserAction(actionData);
            }
            else
            {
                param.LoadConditionAction(actionData, true);
            }
        }
        
        /// <summary>
        /// Lets the parameter prepare for the scenario start with the action data, then loads the
        /// same data as its scenario action; both calls use the same object, in this order.
        /// </summary>
        public void OnScenarioStartForGuide(ScenarioActionData actionData)
        {
            ParameterInstance param = GetParameter(actionData.parameterTitle);
            if (param == null)
            {
                Debug.LogWarning($"[Guide] Failed to find parameter {actionData.parameterTitle} on interactable {_title} during scenario start. Please check the scenario data.");
                return;
            }
            
            param.OnScenarioStartForGuide(actionData);
            param.LoadScenarioAction(actionData);
        }

        /// <summary>
        /// Applies a change received in explore mode. Value changes go to
        /// OnValueUpdateReceivedForExplore. Action changes deserialize change.value into the data
        /// type that matches the change type and load it. A change type with no case here is
        /// ignored.
        /// </summary>
        public void OnParameterUpdateReceivedForExplore(ChangeInfo change)
        {
            ParameterInstance param = GetParameter(change.parameterTitle);
            if (param == null)
            {
                Debug.LogWarning($"[Explore] Failed to find parameter {change.parameterTitle} on interactable {_title} while receiving a parameter value change. Please check the request data.");
                return;
            }

            switch (change.changeType)
            {
                case ChangeType.INITIALIZATION_VALUE:
                {
                    param.OnValueUpdateReceivedForExplore(change);
                    // After an initialization value arrives, any action still running is deleted
                    // so that it does not overwrite the new starting value.
                    param.DeleteCurrentAction();
                    break;
                }
                case ChangeType.SCENARIO_VALUE:
                {
                    param.OnValueUpdateReceivedForExplore(change);
                    break;
                }
                case ChangeType.USER_VALUE:
                {
                    param.OnValueUpdateReceivedForExplore(change);
                    break;
                }
                case ChangeType.SCENARIO_ACTION:
                    ScenarioActionData scenarioActionData = change.value.ToObject<ScenarioActionData>();
                    param.LoadScenarioAction(scenarioActionData);
                    break;
                case ChangeType.CONDITION_ACTION:
                    ConditionActionData conditionActionData = change.value.ToObject<ConditionActionData>();
                    param.LoadConditionAction(conditionActionData, true);
                    break;
                case ChangeType.USER_ACTION:
                    ConditionActionData userActionData = change.value.ToObject<ConditionActionData>();
                    param.LoadUserAction(userActionData);
                    break;
                case ChangeType.FALLBACK_ACTION:
                    FallbackActionData fallbackActionData = change.value.ToObject<FallbackActionData>();
                    param.LoadFallbackAction(fallbackActionData);
                    break;
            }
        }

        /// <summary>
        /// Guide mode handles only user values and condition, user and fallback actions; any other
        /// change type falls through the switch and is ignored.
        /// </summary>
        public void OnParameterUpdateReceivedForGuide(ChangeInfo change)
        {
            ParameterInstance param = GetParameter(change.parameterTitle);
            if (param == null)
            {
                Debug.LogWarning($"[Guide] Failed to find parameter {change.parameterTitle} on interactable {_title} while receiving a parameter value change.");
                return;
            }
            
            switch (change.changeType)
            {
                case ChangeType.USER_VALUE:
                {
                    param.OnValueUpdateReceivedForGuide(change);
                    break;
                }
                case ChangeType.CONDITION_ACTION:
                    ConditionActionData conditionActionData = change.value.ToObject<ConditionActionData>();
                    param.LoadConditionAction(conditionActionData, true);
                    break;
                case ChangeType.USER_ACTION:
                    ConditionActionData userActionData = change.value.ToObject<ConditionActionData>();
                    // When the session is not single player, the user and fallback actions are
                    // also signalled with the owner's actor number before they are loaded.
                    if (!_scenarioLoadContext.IsLoadedAsSinglePlayerSession)
                    {
                        // Load condition logs on a parameter that has a distinctly called user request signifies the action is the result of a condition
                        param.SignalConditionActionLoad(userActionData, ActionLoadContext.UserAction(change.ownerActorNumber));
                    }
                    
                    param.LoadUserAction(userActionData);
                    break;
                case ChangeType.FALLBACK_ACTION:
                    FallbackActionData fallbackActionData = change.value.ToObject<FallbackActionData>();
                    
                    if (!_scenarioLoadContext.IsLoadedAsSinglePlayerSession)
                    {
                        param.SignalFallbackActionLoad(fallbackActionData, change.ownerActorNumber);
                    }
                    
                    param.LoadFallbackAction(fallbackActionData);
                    break;
            }
        }

        /// <summary>
        /// A linear search by exact, case-sensitive title. The first match wins if titles repeat,
        /// and null is returned when none match; callers log a warning and stop on null.
        /// </summary>
        public ParameterInstance GetParameter(string parameterTitle)
        {
            foreach (var param in _parameters)
            {
                if (param.Title == parameterTitle)
                {
                    return param;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Passes the cancellation to the matching parameter; an unknown title only logs a warning.
        /// </summary>
        public void CancelParameterValueUpdate(ConditionActionData actionData)
        {
            ParameterInstance param = GetParameter(actionData.parameterTitle);
            if (param == null)
            {
                Debug.LogWarning($"[Guide] Failed to find parameter {actionData.parameterTitle} on interactable {_title} while receiving a parameter value change cancelation.");
                return;
            }
            
            param.CancelValueUpdate(actionData);
        }

        public void ResetParameterToDefaultValue(string parameterTitle)
        {
            ParameterInstance param = GetParameter(parameterTitle);
            if (param == null)
            {
                Debug.LogWarning($"[Guide] Failed to find parameter {parameterTitle} on interactable {_title} while resetting to default value.");
                return;
            }
            
            param.ResetToDefaultValue();
        }

        /// <summary>
        /// First sets the component's instance to this object so the scene component and the
        /// runtime data point at each other, then links every parameter to the controller.
        /// </summary>
        public void Link(ParameterController controller)
        {
            _component.SetInstance(this);
            foreach (ParameterInstance param in _parameters)
            {
                param.Link(controller);
            }
        }
        
        /// <summary>
        /// Unlinks only the parameters; the component keeps its reference to this instance.
        /// </summary>
        public void UnLink()
        {
            foreach (ParameterInstance param in _parameters)
            {
                param.UnLink();
            }
        }

        public void OnEvaluationFinished()
        {
            foreach (var param in _parameters)
            {
                param.OnEvaluationFinished();
            }
        }
        
        /// <summary>
        /// Writes the identifier into the same JObject the parameter passed in, before re-raising
        /// it, so listeners can tell which interactable the change came from.
        /// </summary>
        private void OnParameterChanged(JObject change)
        {
            change["interactableIdentifier"] = _interactableIdentifier;
            ParameterChanged?.Invoke(change);
        }

        private void OnParameterCanceledValueChange(JObject change)
        {
            change["interactableIdentifier"] = _interactableIdentifier;
            ParameterCanceledFieldChange?.Invoke(change);
        }

        /// <summary>
        /// Copies the serialized identity fields from the component's Instance into a new object.
        /// It builds new parameter instances from the component and keeps the component for Link.
        /// </summary>
        public static InteractableInstance FromComponent(InteractableComponent component)
        {
            InteractableInstance dataInstance = component.Instance;

            return new()
            {
                _interactableIdentifier = dataInstance._interactableIdentifier,
                _referenceId = dataInstance._referenceId,
                _title = dataInstance._title,
                _imageFileName = dataInstance._imageFileName,
                _parameters = ParameterInstance.FromInteractableComponent(component),
                _component = component,
            };
        }
    }

    /// <summary>
    /// Inspector-configured check that compares a parameter component's current value with a fixed
    /// value written as text.
    /// </summary>
    [Serializable]
    public class ParameterConditionReference
    {
        [SerializeField] private ParameterComponentBase _component;
        [SerializeField] private ComparisonOperator _comparison;
        [SerializeField] private string _value;

        /// <summary>
        /// Parsed from _value on the first IsTrue call and cached; a later change to _value is not
        /// seen after that.
        /// </summary>
        private JValue _conditionValue;
        
        /// <summary>
        /// Returns whether the value of the assigned parameter component meets the condition.
        /// </summary>
        public bool IsTrue()
        {
            _conditionValue ??= JValueUtility.ParseToParameterDataType(_value);
            // The left operand is the parameter's live value and the right operand is the cached
            // condition value, so an operator such as greater-than reads "current > configured".
            return JValueUtility.CompareValues(_component.GetBaseInstance().GetCurrentJValue(), _conditionValue, _comparison);
        }
    }
}
