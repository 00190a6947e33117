using System;
using System.Collections;
using System.Collections.Generic;
using Echo.Scenario;
using Echo.Shared;
using UnityEngine;

namespace Echo
{
    /// <summary>
    ///     Performs a sequence of predefined actions when certain relation conditions are met
    /// </summary>
    public class UserActionSequencer : MonoBehaviour
    {
        [Header("Sequences")]
        [SerializeField]
        private SequenceData[] _sequences;

        private EchoAppType _echoAppType;
        /// <summary>
        /// Keyed by the relation itself, so each serialized sequence can have at most one running
        /// coroutine at a time.
        /// </summary>
        private readonly Dictionary<RawRelationData, Coroutine> _runningSequences = new Dictionary<RawRelationData, Coroutine>();
        /// <summary>
        /// Entries here are added by the coroutine on its first step and removed together with the
        /// matching entry in _runningSequences.
        /// </summary>
        private readonly Dictionary<RawRelationData, ActionSequence> _runningActionSequences = new Dictionary<RawRelationData, ActionSequence>();

        private void Awake()
        {
            SharedCallbacks.ScenarioLoaded += OnScenarioLoaded;
            SharedCallbacks.ScenarioEvaluated += OnScenarioEvaluated;
        }
        
        private void OnDestroy()
        {
            SharedCallbacks.ScenarioLoaded -= OnScenarioLoaded;
            SharedCallbacks.ScenarioEvaluated -= OnScenarioEvaluated;
        }
        
        private void OnScenarioLoaded(IPlatformDataProvider platformDataProvider)
        {
            _echoAppType = platformDataProvider.GetAppType();
        }
        
        private void OnScenarioEvaluated(IScenarioDataProvider scenarioDataProvider, SimulationType type)
        {
            // Sequences only run for user-simulated evaluations, and never when the app type
            // reported at scenario load is GUIDE.
            if (_echoAppType == EchoAppType.GUIDE || type != SimulationType.USER_SIMULATED)
            {
                return;
            }
            
            for (var i = 0; i < _sequences.Length; i++)
            {
                var data = _sequences[i];
                var relation = data.relation;

                // A relation that is already running is only checked for lapsed conditions and is
                // never restarted while its entry exists.
                if (_runningSequences.TryGetValue(relation, out var routine))
                {
                    EvaluateRunningSequence(relation, routine, scenarioDataProvider);
                }
                else
                {
                    EvaluateRelation(relation, scenarioDataProvider);
                }
            }
        }
        
        private void EvaluateRunningSequence(RawRelationData relation, Coroutine routine, IScenarioDataProvider scenarioDataProvider)
        {
            // if condition are not met, stop routine and remove it from the running routines
            if (RawRelationDataExtensions.EvaluateConditions(relation, scenarioDataProvider))
            {
                return;
            }
            
            // Stopping the coroutine alone would leave the parameter's user action in progress, so
            // the action sequence is cancelled as well.
            StopCoroutine(routine);
            if (_runningActionSequences.TryGetValue(relation, out var actionSequence))
            {
                actionSequence.Cancel();
            }
            _runningActionSequences.Remove(relation);
            _runningSequences.Remove(relation);
        }

        private void EvaluateRelation(RawRelationData relation, IScenarioDataProvider scenarioDataProvider)
        {
            // Relations without control signals are skipped with a warning on every evaluation,
            // not just once.
            if (!relation.ContainsControlSignal())
            {
                Debug.LogWarning("Relations used by the action sequencer should contain control signals.");
                return;
            }
            
            if (!RawRelationDataExtensions.EvaluateConditions(relation, scenarioDataProvider))
            {
                return;
            }

            // An empty action list would end the coroutine immediately, so no routine is started
            // for it.
            if (relation.actions.Length == 0)
            {
                return;
            }
            
            var routine = StartCoroutine(ActionSequenceRoutine(relation, scenarioDataProvider));
            if (_runningActionSequences.ContainsKey(relation))
            {
                _runningSequences.Add(relation, routine);
            }
        }
        
        private IEnumerator ActionSequenceRoutine(RawRelationData relation, IScenarioDataProvider scenarioDataProvider)
        {
            // Copied so the relation's own action array is never modified while actions are
            // consumed.
            var remainingActions = new List<RawActionData>(relation.actions);
            var runningAction = new RawActionData();
            var sequence = new ActionSequence();
            _runningActionSequences.Add(relation, sequence);
            
            while (true)
            {
                // A new action is loaded only when none is loaded or the current one has reached
                // its end value.
                if (!sequence.IsInitialized || sequence.IsFinished)
                {
                    var wasLoaded = LoadActionIntoSequence(remainingActions, scenarioDataProvider, sequence);
                    // A failed load ends the routine and frees the relation, so a later evaluation
                    // with met conditions starts it again from the first action.
                    if (!wasLoaded)
                    {
                        RemoveSequenceRoutineData(relation);
                        yield break;
                    }
                    
                    // LoadActionIntoSequence always reads index 0, so the action is removed from
                    // the list only after it has loaded.
                    runningAction = remainingActions[0];
                    remainingActions.RemoveAt(0);
                    sequence.Start();
                }

                if (sequence.IsConstrained)
                {
                    // A constrained last action cannot be postponed, so the whole sequence ends.
                    if (remainingActions.Count == 0)
                    {
                        RemoveSequenceRoutineData(relation);
                        yield break;
                    }
                    
                    // A constrained action is moved behind the next one. For actions [B, C] while
                    // A runs, the list becomes [B, A, C] and B loads next frame.
                    remainingActions.Insert(1, runningAction);
                    sequence.DeInitialize();
                }

                yield return null;
            }
        }
        
        private void RemoveSequenceRoutineData(RawRelationData relation)
        {
            _runningActionSequences.Remove(relation);
            _runningSequences.Remove(relation);
        }
        
        private static bool LoadActionIntoSequence(List<RawActionData> remainingActions, IScenarioDataProvider scenarioDataProvider, ActionSequence sequence)
        {
            // Always unsubscribes from the previous parameter before loading, including when
            // nothing is left to load.
            sequence.DeInitialize();
            
            if (remainingActions.Count == 0)
            {
                return false;
            }
            
            var rawAction = remainingActions[0];
            var instance = scenarioDataProvider.GetParameter(rawAction.parameter.interactableIdentifier, rawAction.parameter.parameterTitle);
                
            if (instance is null)
            {
                Debug.LogError("Failed to load condition action from condition action sequencer. Parameter not found. Make sure it is part of the scenario.");
                return false;
            }
            
            var actionData = rawAction.ToConditionActionData();
            sequence.Initialize(instance, actionData);

            return true;
        }

        
        /// <summary>
        /// Tracks one parameter's user action at a time and marks it finished once the parameter
        /// reaches the action's end value.
        /// </summary>
        private class ActionSequence
        {
            public bool IsFinished { get; private set; }
            public bool IsInitialized { get; private set; }
            /// <summary>
            /// False while uninitialized, so _instance is never read when it is null.
            /// </summary>
            public bool IsConstrained => IsInitialized && _instance.IsConstrained;

            private ParameterInstance _instance;
            private ConditionActionData _actionData;

            public void DeInitialize()
            {
                if (_instance is null)
                {
                    return;
                }
                
                _instance.Changed -= OnInstanceChanged;
                
                _instance = null;
                IsInitialized = false;
            }

            public void Initialize(ParameterInstance instance, ConditionActionData actionData)
            {
                _instance = instance;
                _actionData = actionData;
                IsFinished = false;
                IsInitialized = true;
            }

            public void Start()
            {
                var currentValue = _instance.GetCurrentJValue();
                // A parameter already at the end value finishes at once, without subscribing or
                // loading an action.
                if (JValueUtility.CompareValues(currentValue, _actionData.newEndValue, ComparisonOperator.EQUALS))
                {
                    IsFinished = true;
                    return;
                }
                
                _instance.Changed += OnInstanceChanged;
                
                // Adjusts the action's duration from the current value before the action is
                // signalled and loaded.
                ScenarioUtility.BaseActionDurationOnSpeed(currentValue, ref _actionData);
                var context = ActionLoadContext.UserAction(_instance.ControllerActorNumber);
                _instance.SignalConditionActionLoad(_actionData, context);
                _instance.LoadUserAction(_actionData);
            }

            private void OnInstanceChanged(Newtonsoft.Json.Linq.JObject change)
            {
                var currentValue = _instance.GetCurrentJValue();
                IsFinished = JValueUtility.CompareValues(currentValue, _actionData.newEndValue, ComparisonOperator.EQUALS);
            }

            public void Cancel()
            {
                // Does nothing to the parameter when the sequence is not initialized.
                _instance?.CancelValueUpdate(_actionData);
                DeInitialize();
            }
        }

        [Serializable]
        private struct SequenceData
        {
            public string title;
            public RawRelationData relation;
        }
    }
}
