using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Holds one session's interactable instances, forwards their parameter changes tagged with
    /// this session's index, and runs condition relations for user and simulated changes.
    /// </summary>
    [Serializable]
    public class ScenarioInstance
    {
        public event Action<JObject> Changed;
        public event Action<SimulationType> Evaluated;

        /// <summary>
        /// Every loaded interactable; guide default values, change requests and linking look here.
        /// </summary>
        private readonly List<InteractableInstance> _allInteractableInstances = new List<InteractableInstance>();
        /// <summary>
        /// Only the interactables used by the scenario, filled by LoadScenarioInteractableValues;
        /// update, pause, stop and evaluation touch only these.
        /// </summary>
        private readonly List<InteractableInstance> _scenarioInteractableInstances = new List<InteractableInstance>();
        /// <summary>
        /// A set, so a parameter that changes several times between two updates is evaluated once.
        /// </summary>
        private readonly HashSet<ParameterInfo> _parametersToEvaluate = new HashSet<ParameterInfo>();
        private readonly GuideRelationEvaluator _evaluator;

        private readonly ScenarioPlayer _player;
        private readonly int _index;

        private ScenarioLoadContext _loadContext;

        //--------------------------------------------------
        // Constructor
        //--------------------------------------------------

        public ScenarioInstance(ScenarioPlayer player, ScenarioLoadContext context, int index)
        {
            _loadContext = context;
            // The evaluator keeps this list itself, so it must stay the same list object and is
            // filled in place later.
            _evaluator = new GuideRelationEvaluator(_loadContext, _scenarioInteractableInstances);
            _player = player;
            _index = index;
        }

        //--------------------------------------------------
        // PUBLIC
        //--------------------------------------------------
        public void LoadInteractableInstances()
        {
            // Builds one instance per loaded component; calling this twice would add duplicates
            // and subscribe the handlers again.
            foreach (var interactableComponent in _player.loadedInteractableComponents)
            {
                var interactableInstance = InteractableInstance.FromComponent(interactableComponent);

                interactableInstance.ParameterChanged += OnInteractableChanged;

                // Cancellation requests are only wired up when no explore players are loaded.
                if (_loadContext.IsLoadedWithoutExplores)
                {
                    interactableInstance.ParameterCanceledFieldChange += (JObject infoJObject) =>
                    {
                        var info = infoJObject.ToObject<ChangeCancelationInfo>();
                        RequestChangeCancelation(info);
                    };
                }

                _allInteractableInstances.Add(interactableInstance);
            }
        }

        public void LoadDefaultInteractableValues(InteractableData[] interactableData)
        {
            foreach (var contentData in interactableData)
            {
                // Interactables missing from the scene are skipped with a warning, so mismatched
                // data loads partially instead of failing.
                var found = InteractableUtility.GetInteractableInstanceUsingData(contentData, _allInteractableInstances, out var interactableInstance);

                if (!found)
                {
                    Debug.LogWarning("Could not find interactable " + contentData.interactableContent.title + " with id " + contentData.interactableIdentifier + ". Make sure the interactable and scenario data match.");
                    continue;
                }

                interactableInstance.InitializeParametersForGuide(contentData, _loadContext);
            }
        }

        public void ReloadDefaultInteractableValues(InteractableData[] interactableData)
        {
            foreach (var contentData in interactableData)
            {
                var found = InteractableUtility.GetInteractableInstanceUsingData(contentData, _allInteractableInstances, out var interactableInstance);

                if (!found)
                {
                    continue;
                }

                interactableInstance.ReInitializeParametersForGuide(contentData);
            }
        }

        public void LoadScenarioInteractableValues(ScenarioData scenarioData, ScenarioActionData[] scenarioActionData)
        {
            // Must run before the lookups below, which search only the scenario list this fills.
            InteractableUtility.InitializeScenarioInteractableList(scenarioData, _allInteractableInstances, _scenarioInteractableInstances);

            foreach (var data in scenarioActionData)
            {
                var found = InteractableUtility.GetInteractableInstanceUsingData(data, _scenarioInteractableInstances, out var interactableInstance);

                if (!found)
                {
                    continue;
                }

                interactableInstance.InitializeScenarioParameterForGuide(data);
            }
        }

        public void ReloadScenarioInteractableValues(ScenarioActionData[] scenarioActionData)
        {
            foreach (var data in scenarioActionData)
            {
                var found = InteractableUtility.GetInteractableInstanceUsingData(data, _scenarioInteractableInstances, out var interactableInstance);

                if (!found)
                {
                    continue;
                }

                interactableInstance.InitializeScenarioParameterForGuide(data);
            }
        }

        public void Start(ScenarioActionData[] scenarioActionData)
        {
            foreach (var data in scenarioActionData)
            {
                var found = InteractableUtility.GetInteractableInstanceUsingData(data, _scenarioInteractableInstances, out var interactableInstance);

                if (!found)
                {
                    continue;
                }

                interactableInstance.OnScenarioStartForGuide(data);
            }
        }

        public void Update()
        {
            // Parameters update first so that changes they queue are evaluated in this same frame.
            foreach (var interactableInstance in _scenarioInteractableInstances)
            {
                interactableInstance.Update();
            }

            // Drains what AddChangeForEvaluation queued; does nothing when the queue is empty.
            EvaluateConditionsForParameters(SimulationType.SCENARIO_SIMULATED);
        }

        public void Pause()
        {
            foreach (var interactableInstance in _scenarioInteractableInstances)
            {
                interactableInstance.PauseParameters();
            }
        }

        public void Continue()
        {
            foreach (var interactableInstance in _scenarioInteractableInstances)
            {
                interactableInstance.ContinueParameters();
            }
        }

        public void Stop()
        {
            foreach (var interactableInstance in _scenarioInteractableInstances)
            {
                interactableInstance.StopParameters();
            }
        }

        public void RequestChange(ChangeInfo changeInfo)
        {
            // Searches all interactables, not only scenario ones, so guide changes reach objects
            // outside the scenario too.
            var found = InteractableUtility.GetInteractableInstanceUsingData(changeInfo, _allInteractableInstances, out var interactableInstance);

            if (!found)
            {
                return;
            }

            interactableInstance.OnParameterUpdateReceivedForGuide(changeInfo);
        }

        public void RequestChangeCancelation(ChangeCancelationInfo cancelationInfo)
        {
            var relations = _player.GetRelations(SimulationType.USER_SIMULATED);

            _evaluator.EvaluateChangeCancelation(cancelationInfo, relations);
        }

        public void LinkComponents()
        {
            var controller = _loadContext.ParameterController;

            foreach (var interactableInstance in _allInteractableInstances)
            {
                interactableInstance.Link(controller);
            }
        }

        public void UnLinkComponents()
        {
            foreach (var interactableInstance in _allInteractableInstances)
            {
                interactableInstance.UnLink();
            }
        }

        //--------------------------------------------------
        // PRIVATE
        //--------------------------------------------------

        private void OnInteractableChanged(JObject change)
        {
            // The change is tagged with the index before evaluation sees it, since the same
            // JObject is passed on.
            RaiseChangedEvent(change);
            AddChangeForEvaluation(change);
        }

        private void RaiseChangedEvent(JObject change)
        {
            change["scenarioInstanceIndex"] = _index;
            Changed?.Invoke(change);
        }

        private void AddChangeForEvaluation(JObject change)
        {
            var playerState = _player.CurrentState;
            // Changes made while loading or stopped are forwarded but never evaluated.
            if (playerState is not (ScenarioState.STARTING or ScenarioState.STARTED))
            {
                return;
            }

            var info = change.ToObject<ChangeInfo>();
            var changeType = info.changeType;
            if (!_loadContext.AllowsForEvaluationOf(changeType))
            {
                return;
            }

            // User changes are evaluated at once; all others wait for the next Update.
            if (changeType == ChangeType.USER_VALUE)
            {
                EvaluateConditionsForUserChange(info);
                return;
            }

            _parametersToEvaluate.Add(new ParameterInfo(info));
        }

        //--------------------------------------------------
        // Evaluators
        //--------------------------------------------------

        private void EvaluateConditionsForUserChange(ChangeInfo change)
        {
            var relations = _player.GetRelations(SimulationType.USER_SIMULATED);

            _evaluator.EvaluateConditionsForChange(change, relations);
            OnEvaluationFinished(SimulationType.USER_SIMULATED);
        }

        private void EvaluateConditionsForParameters(SimulationType type)
        {
            if (_parametersToEvaluate.Count == 0)
            {
                return;
            }

            var relations = _player.GetRelations(type);

            _evaluator.EvaluateConditionsForParameters(_parametersToEvaluate, relations);
            OnEvaluationFinished(type);
        }

        private void OnEvaluationFinished(SimulationType type)
        {
            // Clears queued simulated parameters even after a user evaluation, so they are dropped
            // rather than evaluated later.
            _parametersToEvaluate.Clear();

            foreach (var interactableInstance in _scenarioInteractableInstances)
            {
                interactableInstance.OnEvaluationFinished();
            }

            Evaluated?.Invoke(type);
        }
    }
}
