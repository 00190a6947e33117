using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// The Guide's scenario runner: loads the selected scenario into scenario instances (one, or one
    /// per participant in individual play mode), links one of them to the scene's interactables and
    /// steps the instances while the scenario runs.
    /// </summary>
    public class ScenarioPlayer : EchoSystem
    {
        public event Action<ScenarioState> ScenarioStateChanged;
        public event Action<SimulationType> ScenarioEvaluated;

        public ScenarioPlayMode CurrentPlayMode { get; set; }
        public ScenarioState CurrentState { get; private set; }
        public bool Initialized { get; private set; }
        public float TimeSinceScenarioStarted { get; private set; }
        public IReadOnlyList<ScenarioInstance> LoadedInstances => _instances;

        /// <summary>
        /// The loaded interactables that the scenario uses.
        /// </summary>
        public List<InteractableComponent> ScenarioInteractableComponents => _scenarioInteractableComponents;

        /// <summary>
        /// Every interactable found in the loaded scenes; each scenario instance builds its own
        /// instances from these.
        /// </summary>
        [NonSerialized] public readonly List<InteractableComponent> loadedInteractableComponents = new List<InteractableComponent>();

        private readonly List<InteractableComponent> _scenarioInteractableComponents = new List<InteractableComponent>();
        private readonly List<ScenarioInstance> _instances = new List<ScenarioInstance>();

        private ScenarioData _scenario;
        private InteractableData[] _defaultInteractables;
        private ScenarioActionData[] _scenarioActions;
        private RelationData[] _userSimulatedRelations = new RelationData[0];
        private RelationData[] _scenarioSimulatedRelations = new RelationData[0];
        private ScenarioInstance _linkedInstance;

        private void Update()
        {
            if (CurrentState != ScenarioState.STARTED)
            {
                return;
            }

            TimeSinceScenarioStarted += Time.deltaTime;
            foreach (ScenarioInstance instance in _instances)
            {
                instance.Update();
            }
        }

        #region Loading

        /// <summary>
        /// Finds the scene's interactables and creates the scenario instances: one in group play
        /// mode, one per player in individual play mode. No player count (0 or -1) means one.
        /// </summary>
        public void Initialize(ScenarioData scenario, InteractableData[] defaultInteractables, int amountOfPlayers)
        {
            ClearInstances();

            _scenario = scenario;
            _defaultInteractables = defaultInteractables ?? new InteractableData[0];
            _scenarioActions = CreateScenarioActions(scenario);
            SortRelations(scenario.scenarioContent.relations ?? new RelationData[0]);

            InteractableUtility.LoadInteractableComponents(loadedInteractableComponents);
            if (scenario.scenarioContent.interactables != null)
            {
                InteractableUtility.InitializeScenarioInteractableList(scenario, loadedInteractableComponents, _scenarioInteractableComponents);
            }

            var context = new ScenarioLoadContext(amountOfPlayers, CurrentPlayMode);
            int instanceCount = CurrentPlayMode == ScenarioPlayMode.INDIVIDUAL ? Mathf.Max(1, amountOfPlayers) : 1;
            for (int i = 0; i < instanceCount; i++)
            {
                var instance = new ScenarioInstance(this, context, i);
                instance.LoadInteractableInstances();
                instance.Evaluated += type => OnInstanceEvaluated(instance, type);
                _instances.Add(instance);
            }

            Initialized = true;
            Debug.Log($"[ScenarioPlayer] Initialized {instanceCount} scenario instance(s) with {loadedInteractableComponents.Count} interactable(s).");
        }

        /// <summary>
        /// Links the scene's interactables to the instance with the given index.
        /// </summary>
        public void SetLinkedScenarioInstance(int instanceIndex)
        {
            if (instanceIndex < 0 || instanceIndex >= _instances.Count)
            {
                Debug.LogWarning($"[ScenarioPlayer] No scenario instance with index {instanceIndex} to link.");
                return;
            }

            ScenarioInstance instance = _instances[instanceIndex];
            if (instance == _linkedInstance)
            {
                return;
            }

            _linkedInstance?.UnLinkComponents();
            _linkedInstance = instance;
            _linkedInstance.LinkComponents();
        }

        /// <summary>
        /// Sets the default values of every interactable, then the scenario's start values.
        /// </summary>
        public void LoadScenario()
        {
            if (!Initialized)
            {
                Debug.LogWarning("[ScenarioPlayer] Cannot load a scenario before the player is initialized.");
                return;
            }

            SetState(ScenarioState.INITIALIZING_DEFAULT_VALUES);
            foreach (ScenarioInstance instance in _instances)
            {
                instance.LoadDefaultInteractableValues(_defaultInteractables);
            }

            SetState(ScenarioState.INITIALIZED_DEFAULT_VALUES);

            SetState(ScenarioState.INITIALIZING_SCENARIO_VALUES);
            foreach (ScenarioInstance instance in _instances)
            {
                instance.LoadScenarioInteractableValues(_scenario, _scenarioActions);
            }

            SetState(ScenarioState.INITIALIZED_SCENARIO_VALUES);
        }

        #endregion Loading

        #region Playing

        public void StartScenario()
        {
            if (CurrentState != ScenarioState.INITIALIZED_SCENARIO_VALUES)
            {
                Debug.LogWarning($"[ScenarioPlayer] Cannot start the scenario in state {CurrentState}.");
                return;
            }

            StartInstances(_instances);
        }

        public void PauseScenario()
        {
            if (CurrentState != ScenarioState.STARTED)
            {
                Debug.LogWarning($"[ScenarioPlayer] Cannot pause the scenario in state {CurrentState}.");
                return;
            }

            foreach (ScenarioInstance instance in _instances)
            {
                instance.Pause();
            }

            SetState(ScenarioState.PAUSED);
        }

        /// <summary>
        /// CONTINUED is announced, then the scenario runs on as STARTED without a second announcement.
        /// </summary>
        public void ContinueScenario()
        {
            if (CurrentState != ScenarioState.PAUSED)
            {
                Debug.LogWarning($"[ScenarioPlayer] Cannot continue the scenario in state {CurrentState}.");
                return;
            }

            foreach (ScenarioInstance instance in _instances)
            {
                instance.Continue();
            }

            SetState(ScenarioState.CONTINUED);
            CurrentState = ScenarioState.STARTED;
        }

        public void StopScenario()
        {
            if (CurrentState != ScenarioState.STARTED && CurrentState != ScenarioState.PAUSED)
            {
                Debug.LogWarning($"[ScenarioPlayer] Cannot stop the scenario in state {CurrentState}.");
                return;
            }

            foreach (ScenarioInstance instance in _instances)
            {
                instance.Stop();
            }

            SetState(ScenarioState.STOPPED);
        }

        /// <summary>
        /// Puts every scenario instance back to its default and start values.
        /// </summary>
        public void ReloadScenario()
        {
            ReloadInstances(_instances);
        }

        public void ReloadScenario(int instanceIndex)
        {
            if (TryGetInstance(instanceIndex, out ScenarioInstance instance))
            {
                ReloadInstances(new[] { instance });
            }
        }

        /// <summary>
        /// Starts a reloaded scenario again.
        /// </summary>
        public void RestartScenario()
        {
            if (CanRestart())
            {
                StartInstances(_instances);
            }
        }

        public void RestartScenario(int instanceIndex)
        {
            if (CanRestart() && TryGetInstance(instanceIndex, out ScenarioInstance instance))
            {
                StartInstances(new[] { instance });
            }
        }

        /// <summary>
        /// Drops the loaded scenario, e.g. before the scenario scenes are left. The scene's components stay linked to
        /// their instances until their scene unloads, as they still update while it fades out.
        /// </summary>
        public void ResetScenarioStateValues()
        {
            _linkedInstance = null;
            ClearInstances();
            TimeSinceScenarioStarted = 0;
            if (CurrentState != ScenarioState.NONE)
            {
                SetState(ScenarioState.NONE);
            }
        }

        #endregion Playing

        #region Changes

        /// <summary>
        /// Applies a change requested by a participant to the scenario instance it names.
        /// </summary>
        public void RequestScenarioChanges(ChangeInfo changeInfo)
        {
            if (TryGetInstance(changeInfo.scenarioInstanceIndex, out ScenarioInstance instance))
            {
                instance.RequestChange(changeInfo);
            }
        }

        public void RequestChangeCancelation(ChangeCancelationInfo cancelationInfo)
        {
            if (TryGetInstance(cancelationInfo.scenarioInstanceIndex, out ScenarioInstance instance))
            {
                instance.RequestChangeCancelation(cancelationInfo);
            }
        }

        /// <summary>
        /// User simulated relations have a condition on a parameter that generates user values;
        /// scenario simulated ones a condition on a parameter that does not (a relation can be both).
        /// </summary>
        public RelationData[] GetRelations(SimulationType type)
        {
            return type == SimulationType.USER_SIMULATED ? _userSimulatedRelations : _scenarioSimulatedRelations;
        }

        public string[] GetScenarioInteractableIdentifiers()
        {
            return _scenarioInteractableComponents.Select(component => component.Instance.InteractableIdentifier).ToArray();
        }

        #endregion Changes

        private void SetState(ScenarioState state)
        {
            CurrentState = state;
            ScenarioStateChanged?.Invoke(state);
        }

        private void StartInstances(IEnumerable<ScenarioInstance> instances)
        {
            TimeSinceScenarioStarted = 0;
            SetState(ScenarioState.STARTING);
            foreach (ScenarioInstance instance in instances)
            {
                instance.Start(_scenarioActions);
            }

            SetState(ScenarioState.STARTED);
        }

        private void ReloadInstances(IEnumerable<ScenarioInstance> instances)
        {
            if (CurrentState < ScenarioState.INITIALIZED_SCENARIO_VALUES)
            {
                Debug.LogWarning($"[ScenarioPlayer] Cannot reload the scenario in state {CurrentState}.");
                return;
            }

            // A reload passes through the loading states, so the scenario is announced and synchronized
            // anew and the participants, stopped with it, follow the reload and the restart.
            SetState(ScenarioState.INITIALIZING_DEFAULT_VALUES);
            foreach (ScenarioInstance instance in instances)
            {
                instance.ReloadDefaultInteractableValues(_defaultInteractables);
                instance.ReloadScenarioInteractableValues(_scenarioActions);
            }

            SetState(ScenarioState.INITIALIZED_SCENARIO_VALUES);
            SetState(ScenarioState.RELOADED);
        }

        private bool CanRestart()
        {
            if (CurrentState == ScenarioState.RELOADED)
            {
                return true;
            }

            Debug.LogWarning($"[ScenarioPlayer] Cannot restart the scenario in state {CurrentState}.");
            return false;
        }

        private bool TryGetInstance(int instanceIndex, out ScenarioInstance instance)
        {
            instance = instanceIndex >= 0 && instanceIndex < _instances.Count ? _instances[instanceIndex] : null;
            if (instance == null)
            {
                Debug.LogWarning($"[ScenarioPlayer] No scenario instance with index {instanceIndex}.");
            }

            return instance != null;
        }

        private void OnInstanceEvaluated(ScenarioInstance instance, SimulationType type)
        {
            // Only the linked instance is shown in the scene, so only its evaluations are passed on.
            if (instance == _linkedInstance)
            {
                ScenarioEvaluated?.Invoke(type);
            }
        }

        private void ClearInstances()
        {
            _linkedInstance?.UnLinkComponents();
            _linkedInstance = null;
            _instances.Clear();
            loadedInteractableComponents.Clear();
            _scenarioInteractableComponents.Clear();
            Initialized = false;
        }

        private static ScenarioActionData[] CreateScenarioActions(ScenarioData scenario)
        {
            var actions = new List<ScenarioActionData>();
            foreach (InteractableData interactable in scenario.scenarioContent.interactables ?? new List<InteractableData>())
            {
                foreach (ParameterData parameter in interactable.interactableContent.parameters ?? new List<ParameterData>())
                {
                    actions.Add(ScenarioActionData.CreateFromInteractable(interactable, parameter, parameter.fields));
                }
            }

            return actions.ToArray();
        }

        private void SortRelations(RelationData[] relations)
        {
            var user = new List<RelationData>();
            var scenario = new List<RelationData>();
            foreach (RelationData relation in relations)
            {
                var conditions = new List<JObject>();
                CollectConditions(relation.conditions, conditions);
                if (conditions.Any(GeneratesUserValues))
                {
                    user.Add(relation);
                }

                if (conditions.Count == 0 || conditions.Any(condition => !GeneratesUserValues(condition)))
                {
                    scenario.Add(relation);
                }
            }

            _userSimulatedRelations = user.ToArray();
            _scenarioSimulatedRelations = scenario.ToArray();
        }

        /// <summary>
        /// Collects the leaf conditions of a condition tree (an array, or a group holding one).
        /// </summary>
        private static void CollectConditions(JToken conditions, List<JObject> leaves)
        {
            JToken list = conditions is JObject group ? group[RelationData.CONDITIONS_FIELD_NAME] : conditions;
            if (!(list is JArray array))
            {
                return;
            }

            foreach (JObject condition in array.OfType<JObject>())
            {
                if (condition.ContainsKey(RelationData.CONDITIONAL_FIELD_NAME))
                {
                    CollectConditions(condition, leaves);
                }
                else
                {
                    leaves.Add(condition);
                }
            }
        }

        private bool GeneratesUserValues(JObject condition)
        {
            var identifier = (string)condition["interactableIdentifier"];
            var title = (string)condition["parameterTitle"];
            foreach (InteractableData interactable in _defaultInteractables)
            {
                if (interactable.interactableIdentifier == identifier &&
                    ParameterUtility.GetDataFromInteractableData(interactable, title, out ParameterData parameter))
                {
                    return parameter.GeneratesUserValues();
                }
            }

            return false;
        }
    }
}
