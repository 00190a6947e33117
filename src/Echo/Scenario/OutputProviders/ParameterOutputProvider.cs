/*
 * A base Unity component that follows one parameter's live instance and passes its value changes
 * to subclasses through OnInstanceValueChanged. Awake picks the serialized component, and OnEnable
 * hooks into it. Hooking either takes the linked instance right away or waits for
 * LinkedToInstance. The first instance taken also subscribes to the scenario data provider. After
 * each scenario evaluation, the override entries are checked against scenario values, and a match
 * swaps which component is followed. A scenario reset, or a later evaluation where no entry
 * matches, puts the serialized component back.
 */
using Echo.Shared;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Echo.Scenario.OutputProviders
{
    public abstract class ParameterOutputProvider<T> : MonoBehaviour where T : ParameterInstance
    {
        [Header("Parameter")]
        [SerializeField] private ParameterComponent<T> _parameter;
        
        [Header("Override Options")]
        [SerializeField]
        [Tooltip("Whether the override entries below are applied.")]
        private bool _useOverride;
        /// <summary>
        /// Checked in array order; the first entry whose condition holds against the scenario is
        /// used.
        /// </summary>
        [SerializeField] private OverrideData[] _overrideData;
        
        /// <summary>
        /// Stays null until the first instance is set, and stays null if the lookup in OnInitialize
        /// fails.
        /// </summary>
        private IScenarioDataProvider _scenarioDataProvider;
        
        /// <summary>
        /// Either _parameter or the component of the active override; HookIntoRuntimeParameter
        /// reads it without a null check.
        /// </summary>
        private ParameterComponent<T> _runtimeParameter;
        /// <summary>
        /// Holds a value while an override is applied, which stops a later match from re-applying
        /// an override.
        /// </summary>
        private OverrideData? _currentOverride;

        /// <summary>
        /// Set only when the provider is found, so a failed lookup is retried, and the warning
        /// logged again, on every SetInstance.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Null while the component is GUIDE-controlled, not yet linked, or between a swap's unhook
        /// and hook.
        /// </summary>
        private T _runtimeParameterInstance;

        #region > Lifetime.
        
        /// <summary>
        /// Runs before OnEnable, so the first hook already has a component to read.
        /// </summary>
        protected virtual void Awake()
        {
            SetRuntimeParameter(_parameter);
        }
        
        private void OnEnable()
        {
            HookIntoRuntimeParameter();
        }
        
        private void OnDisable()
        {
            // Only parameter events are dropped here; the scenario provider subscriptions stay
            // until OnDestroy.
            UnhookFromRuntimeParameter();
        }
        
        /// <summary>
        /// Update the runtime parameter being used to the given one.
        /// </summary>
        private void UpdateRuntimeParameter(ParameterComponent<T> newParameter)
        {
            // Unhook.
            UnhookFromRuntimeParameter();
            
            // Update.
            SetRuntimeParameter(newParameter);
            
            // Hook.
            HookIntoRuntimeParameter();
            
            // Update.
            if (_runtimeParameterInstance != null)
                OnInstanceValueChanged(_runtimeParameterInstance, ChangeType.USER_VALUE);
        }

        /// <summary>
        /// Swaps back to _parameter and pushes its current value as USER_VALUE, so subclasses
        /// update without waiting for a change event.
        /// </summary>
        private void ResetToDefaultRuntimeParameter()
        {
            // Unhook.
            UnhookFromRuntimeParameter();
            
            // Update.
            SetRuntimeParameter(_parameter);
            
            // Hook.
            HookIntoRuntimeParameter();
            
            // Update.
            if (_runtimeParameterInstance != null)
                OnInstanceValueChanged(_runtimeParameterInstance, ChangeType.USER_VALUE);
        }

        private void OnDestroy()
        {
            // The provider is null when no instance was ever linked or the lookup failed, so there
            // is nothing to unsubscribe.
            if (_scenarioDataProvider == null)
                return;

            _scenarioDataProvider.ScenarioEvaluated -= OnScenarioEvaluated;
            _scenarioDataProvider.ScenarioReset -= OnScenarioDataReset;
        }
        
        #endregion
        #region > Virtual Methods.

        /// <summary>
        /// Called with USER_VALUE on linking and on each component swap, and with the event's own
        /// type for value changes.
        /// </summary>
        protected abstract void OnInstanceValueChanged(T instance, ChangeType type);

        /// <summary>
        /// Runs from the first SetInstance; an override that skips base leaves the provider
        /// unsubscribed and _isInitialized false.
        /// </summary>
        protected virtual void OnInitialize(T instance)
        {
            _scenarioDataProvider = TaggedGameObjects.Provider.GetComponent<IScenarioDataProvider>(true);
            if (_scenarioDataProvider == null)
            {
                Debug.LogWarning($"[OutputProvider] Could not find scenario data provider for output provider {gameObject.name} for {instance.Title}.");
                return;
            }

            _scenarioDataProvider.ScenarioEvaluated += OnScenarioEvaluated;
            _scenarioDataProvider.ScenarioReset += OnScenarioDataReset;
            _isInitialized = true;
        }

        /// <summary>
        /// Runs before the swap, while _runtimeParameter is still the previous component.
        /// </summary>
        protected virtual void OnOverrideCallback(ParameterComponent<T> newComponent) { }
        
        /// <summary>
        /// Runs before the serialized component is restored.
        /// </summary>
        protected virtual void OnResetFromOverrideCallback() { }
        
        /// <summary>
        /// Callback when a scenario has been evaluated and simulated. Can access its original data provider.
        /// </summary>
        protected virtual void OnScenarioEvaluated(IScenarioDataProvider provider, SimulationType type) { }
        
        protected virtual void OnScenarioDataReset(IScenarioDataProvider provider) { }
        
        #endregion
        #region > Scenario.
        
        /// <summary>
        /// Overrides are settled first, so the subclass callback sees the component that now
        /// applies.
        /// </summary>
        private void OnScenarioEvaluated(SimulationType type)
        {
            DetermineComponentBasedOnOverrideOptions();
            OnScenarioEvaluated(_scenarioDataProvider, type);
        }
        
        private void OnScenarioDataReset()
        {
            // The reset restores the serialized parameter and clears any recorded override.
            if (_currentOverride.HasValue)
                OnOverrideConditionIsNotMet();
            else if (_runtimeParameter != _parameter)
                ResetToDefaultRuntimeParameter();

            OnScenarioDataReset(_scenarioDataProvider);
        }
        
        /// <summary>
        /// Choose an override ranged text mesh based on flags.
        /// </summary>
        private void DetermineComponentBasedOnOverrideOptions()
        {
            // Perform the first check; overrides apply only when the flag is set.
            if (_useOverride && TryGetOverride(out var data))
            {
                // Returns so that an active override is not cleared in the same pass.
                OnOverrideConditionIsMet(data);
                return;
            }
            
            OnOverrideConditionIsNotMet();
        }

        /// <summary>
        /// Will try to find an override that fulfills the condition.
        /// </summary>
        private bool TryGetOverride(out OverrideData result)
        {
            // With an empty array the loop is skipped and false is returned.
            for (int i = 0; i < _overrideData.Length; i++)
            {
                var datum = _overrideData[i];
                string interactableIdentifier = datum.condition.parameter.interactableIdentifier;
                string parameterTitle = datum.condition.parameter.parameterTitle;
                var comparison = datum.condition.comparison;
                // The raw condition value is parsed on every check, using the entry's declared
                // data type.
                var value = datum.condition.value.ParseToParameterDataType(datum.condition.dataType);
                
                if (!_scenarioDataProvider.CompareToScenarioValue(interactableIdentifier, parameterTitle, comparison, value))
                    continue;
                
                result = datum;
                return true;
            }

            result = default;
            return false;
        }

        /// <summary>
        /// An active override stays in place until no entry matches at all. For example, if A is
        /// active, then A stops matching and B matches, A's component is kept.
        /// </summary>
        private void OnOverrideConditionIsMet(OverrideData data)
        {
            if (_currentOverride.HasValue)
                return;

            if (data.callback)
                OnOverrideCallback(data.component);
            
            // _currentOverride is recorded only after the swap has finished.
            UpdateRuntimeParameter(data.component);
            _currentOverride = data;
        }
        
        private void OnOverrideConditionIsNotMet()
        {
            // Nothing to undo when no override is active, so a reset without an override skips
            // this.
            if (_currentOverride == null)
                return;
            
            if (_currentOverride.Value.callback)
                OnResetFromOverrideCallback();
            
            // Clear.
            ResetToDefaultRuntimeParameter();
            _currentOverride = null;
        }
        
        #endregion
        #region > Parameter.
        
        /// <summary>
        /// Handles the case where the component was not linked when it was hooked.
        /// </summary>
        private void OnLinkedToInstance(T instance)
        {
            SetInstance(instance);
            OnInstanceValueChanged(_runtimeParameterInstance, ChangeType.USER_VALUE);
        }

        /// <summary>
        /// The Changed handler is removed before the reference is dropped, so the old instance no
        /// longer reaches this provider.
        /// </summary>
        private void OnBeforeUnlinkFromInstance(T instance)
        {
            _runtimeParameterInstance.Changed -= OnParameterChanged;
            _runtimeParameterInstance = null;
        }

        /// <summary>
        /// Initialization runs before the instance is stored, and the instance's Title is only used
        /// in the warning.
        /// </summary>
        private void SetInstance(T instance)
        {
            if (!_isInitialized)
                OnInitialize(instance);

            _runtimeParameterInstance = instance;
            _runtimeParameterInstance.Changed += OnParameterChanged;
        }

        private void OnParameterChanged(JObject change)
        {
            // The change payload carries its type as an integer that is cast to ChangeType; events
            // that are not value changes are ignored.
            var changeType = (ChangeType) (int) change["changeType"];
            if (!changeType.IsValueChangeType())
                return;
            
            OnInstanceValueChanged(_runtimeParameterInstance, changeType);
        }

        #endregion
        #region > Runtime Parameter.

        private void SetRuntimeParameter(ParameterComponent<T> parameter)
        {
            _runtimeParameter = parameter;
        }

        /// <summary>
        /// GUIDE-controlled instances get no subscriptions at all, so no value callbacks fire for
        /// them.
        /// </summary>
        private void HookIntoRuntimeParameter()
        {
            if (_runtimeParameter.Instance.Controller == ParameterController.GUIDE)
                return;

            if (_runtimeParameter.Instance.IsLinked)
            {
                SetInstance(_runtimeParameter.Instance);
            }
            else
            {
                _runtimeParameter.LinkedToInstance += OnLinkedToInstance;
            }
            
            _runtimeParameter.BeforeUnlinkFromInstance += OnBeforeUnlinkFromInstance;
        }
        
        private void UnhookFromRuntimeParameter()
        {
            // Null only when no component was ever assigned.
            if (_runtimeParameter == null)
                return;

            // Cleared before the GUIDE check, so no stale instance remains on any path.
            _runtimeParameterInstance = null;

            if (_runtimeParameter.Instance.Controller == ParameterController.GUIDE)
                return;
            
            // Changed was subscribed only through SetInstance, which needs a linked instance.
            if (_runtimeParameter.Instance.IsLinked)
                _runtimeParameter.Instance.Changed -= OnParameterChanged;
            
            _runtimeParameter.LinkedToInstance -= OnLinkedToInstance;
            _runtimeParameter.BeforeUnlinkFromInstance -= OnBeforeUnlinkFromInstance;
        }
        
        /// <summary>
        /// One override entry: the scenario condition to test, the component to follow while it
        /// holds, and whether the override callbacks run.
        /// </summary>
        [Serializable]
        private struct OverrideData
        {
            public RawConditionData condition;
            public ParameterComponent<T> component;
            public bool callback;
        }

        #endregion
    }
}
