using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using UnityEngine;
using Echo.Scenario;
using Echo.Shared;

namespace Echo.Networking
{
    /// <summary>
    /// Participant-side mirror of the shared scenario: applies changes batched by the leading
    /// device, follows its start, pause, continue, stop and reload events, and forwards local
    /// parameter changes back over the network.
    /// </summary>
    public class ExploreScenarioSynchronizer : MonoBehaviour, IScenarioDataProvider
    {
        private readonly List<InteractableComponent> _scenarioInteractableComponents = new();
        private readonly List<InteractableComponent> _allInteractableComponents = new();

        private readonly List<InteractableInstance> _allInteractableInstances = new();
        private readonly List<InteractableInstance> _scenarioInteractableInstances = new();

        /// <summary>
        /// The callback is static because a field initializer cannot refer to instance members; it
        /// only fades the screen and raises the network event.
        /// </summary>
        private readonly ScenarioChangeReceiver _changeReceiver =
            new(OnScenarioInitialized);

        private ExploreRelationEvaluator _relationEvaluator;

        private bool _isUpdateReady;

        /// <summary>
        /// Both stay -1 until known: the scenario index until the scenario scene is initialized,
        /// the actor number until first asked for inside a room.
        /// </summary>
        private int _sharedScenarioInstanceIndex = -1;
        private int _controllerActorNumber = -1;

        private ScenarioState _scenarioState;

        private RelationData[] _userSimulatedRelations;

        public event Action<SimulationType> ScenarioEvaluated;
        public event Action ScenarioReset;

        public void Initialize()
        {
            EchoExplore.MoveGameObjectToScene(gameObject);
            LoadAllInteractableComponents();

            SharedCallbacks.AddCallbackProvider(this);

            PhotonNetwork.NetworkingClient.EventReceived += OnNetworkEventReceived;
        }

        /// <summary>
        /// Returns -1 outside a room. Inside one, the first call caches the local actor number, so
        /// later calls keep that value even if the local actor number changes.
        /// </summary>
        public int GetControllerActorNumber()
        {
            if (!PhotonNetwork.InRoom)
            {
                return -1;
            }

            if (_controllerActorNumber == -1)
            {
                _controllerActorNumber = PhotonNetwork.LocalPlayer.ActorNumber;
            }

            return _controllerActorNumber;
        }

        /// <summary>
        /// The receiver is reset before asking for a reload so the timeout for the new batch of
        /// generated values starts from scratch.
        /// </summary>
        public void RequestReload()
        {
            _changeReceiver.Reset();

            EchoNetwork.RequestScenarioReload(_sharedScenarioInstanceIndex);
        }

        public bool CanInteractWithScenario()
        {
            return EchoExplore.IsExploreApplication &&
                   _scenarioState == ScenarioState.STARTED;
        }

        public bool CompareToScenarioValue(
            string interactableIdentifier,
            string parameterTitle,
            ComparisonOperator comparison,
            JValue value)
        {
            var parameter = GetParameter(interactableIdentifier, parameterTitle);
            if (parameter == null)
            {
                return false;
            }

            var currentValue = parameter.GetCurrentJValue();
            return JValueUtility.CompareValues(currentValue, value, comparison);
        }

        public ParameterInstance GetParameter(string interactableIdentifier, string parameterTitle)
        {
            var interactableInstance = InteractableUtility.FindInteractableInstance(
                _scenarioInteractableInstances, interactableIdentifier);
            if (interactableInstance == null)
            {
                return null;
            }

            var parameter = interactableInstance.GetParameter(parameterTitle);
            if (parameter == null)
            {
                Debug.LogError($"Failed to find parameter with title {parameterTitle} on " +
                               $"interactable with identifier {interactableIdentifier}");
                return null;
            }

            return parameter;
        }

        /// <summary>
        /// Nothing runs until the scenario scene has been initialized, and nothing runs while
        /// paused or stopped, because those handlers clear _isUpdateReady.
        /// </summary>
        private void Update()
        {
            if (!_isUpdateReady)
            {
                return;
            }

            _changeReceiver.Update();

            foreach (var interactableInstance in _scenarioInteractableInstances)
            {
                interactableInstance.Update();
            }
        }

        private void OnDestroy()
        {
            PhotonNetwork.NetworkingClient.EventReceived -= OnNetworkEventReceived;
        }

        private void OnNetworkEventReceived(EventData data)
        {
            // Event codes not listed here are ignored, so other multiplayer events sharing this
            // callback pass through.
            switch ((MultiplayerEvent)data.Code)
            {
                case MultiplayerEvent.GUIDE_INITIALIZING_SCENARIO_SCENE:
                    OnScenarioSceneInitializing(data);
                    break;

                case MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE:
                    OnScenarioSceneInitialized(data);
                    break;

                case MultiplayerEvent.STARTED_SCENARIO:
                    _scenarioState = ScenarioState.STARTED;
                    break;

                case MultiplayerEvent.PAUSED_SCENARIO:
                    _scenarioState = ScenarioState.PAUSED;
                    OnScenarioPaused();
                    break;

                case MultiplayerEvent.CONTINUED_SCENARIO:
                    _scenarioState = ScenarioState.STARTED;
                    OnScenarioContinued();
                    break;

                case MultiplayerEvent.STOPPED_SCENARIO:
                    _scenarioState = ScenarioState.STOPPED;
                    OnScenarioStopped();
                    break;

                case MultiplayerEvent.RELOADED_SCENARIO:

                    _scenarioState = ScenarioState.RELOADED;
                    OnScenarioReloaded();
                    break;
            }
        }

        /// <summary>
        /// Every interactable in the scene gets an instance, not only the scenario ones, because
        /// batches with generated values are applied against the full list.
        /// </summary>
        private void LoadAllInteractableComponents()
        {
            _allInteractableComponents.Clear();
            _allInteractableInstances.Clear();
            InteractableUtility.FindInteractableComponents(_allInteractableComponents);

            // The local actor number is read directly here rather than through
            // GetControllerActorNumber, so this works before the device has joined a room.
            var controllerActorNumber = PhotonNetwork.LocalPlayer.ActorNumber;
            foreach (var comp in _allInteractableComponents)
            {
                var instance = InteractableInstance.FromComponent(comp);
                instance.ParameterChanged += OnInteractableChanged;
                instance.ParameterCanceledFieldChange += OnInteractableChangeCanceled;
                instance.Link(ParameterController.EXPLORE);
                instance.InitializeParametersForExplore(controllerActorNumber);
                _allInteractableInstances.Add(instance);
            }

            LogState("Loaded interactable instances");
        }

        private void OnScenarioSceneInitializing(EventData eventData)
        {
            // The payload is UTF-8 JSON of a RelationData array; it is kept for evaluating changes
            // this device makes itself.
            var data = (byte[])eventData.CustomData;
            _userSimulatedRelations = JsonConvert.DeserializeObject<RelationData[]>(Encoding.UTF8.GetString(data));
        }

        private void OnScenarioSceneInitialized(EventData data)
        {
            // Expected layout: index 0 is a string array of interactable names and index 1 is the
            // scenario instance index. Any other layout throws on the casts.
            var synchronizationData = (object[])data.CustomData;
            var interactableNames = (string[])synchronizationData[0];
            var scenarioInstanceIndex = (int)synchronizationData[1];

            _sharedScenarioInstanceIndex = scenarioInstanceIndex;

            // Both lists are cleared, so only this scenario's interactables are in them.
            _scenarioInteractableComponents.Clear();
            _scenarioInteractableInstances.Clear();

            InteractableUtility.InitializeScenarioInteractableList(
                interactableNames, _allInteractableComponents,
                _scenarioInteractableComponents);

            InteractableUtility.InitializeScenarioInteractableList(
                interactableNames, _allInteractableInstances,
                _scenarioInteractableInstances);

            var controllerActorNumber = GetControllerActorNumber();
            _relationEvaluator = new ExploreRelationEvaluator(
                _scenarioInteractableInstances,
                controllerActorNumber);

            // The receiver is reset before updates are enabled, so a new scenario waits again for
            // its initial generated values before the initialized callback fires.
            _changeReceiver.Reset();
            _isUpdateReady = true;

            LogState("Loaded scenario interactable instances");
        }

        private void OnScenarioPaused()
        {
            foreach (var interactableInstance in _scenarioInteractableInstances)
            {
                interactableInstance.PauseParameters();
            }

            _isUpdateReady = false;
            LogState("Paused scenario interactable instances");
        }

        private void OnScenarioContinued()
        {
            foreach (var interactableInstance in _scenarioInteractableInstances)
            {
                interactableInstance.ContinueParameters();
            }

            _isUpdateReady = true;
            LogState("Continued scenario interactable instances");
        }

        private void OnScenarioStopped()
        {
            foreach (var interactableInstance in _scenarioInteractableInstances)
            {
                interactableInstance.StopParameters();
            }

            _isUpdateReady = false;
            LogState("Stopped scenario interactable instances");
        }

        private void OnScenarioReloaded()
        {
            ScenarioReset?.Invoke();
            LogState("Reloaded scenario interactable instances");
        }

        /// <summary>
        /// The payload is a JSON array of strings, and each string is itself a serialized
        /// ChangeInfo, matching what ScenarioChangeCache produces. An empty batch is still applied
        /// and still raises ScenarioEvaluated.
        /// </summary>
        public void SynchronizeChanges(byte[] changeBytes)
        {
            var changes = JsonConvert.DeserializeObject<List<string>>(Encoding.UTF8.GetString(changeBytes))
                .Select(JsonConvert.DeserializeObject<ChangeInfo>).ToArray();
            // One list is chosen for the whole batch: if any change is INITIALIZATION_VALUE, all
            // changes in it are looked up among every interactable.
            var instances = GetInteractableListForReceivingChanges(changes);
            for (var i = 0; i < changes.Length; i++)
            {
                SynchronizeChange(changes[i], instances);
            }

            // Receive is called after the changes are applied, so the initialization timeout
            // restarts only once this batch is in place.
            _changeReceiver.Receive(changes);

            ScenarioEvaluated?.Invoke(SimulationType.SCENARIO_SIMULATED);
        }

        private void SynchronizeChange(ChangeInfo changeInfo, List<InteractableInstance> instances)
        {
            // Drops changes meant for another scenario instance, including any that arrive before
            // initialization, while the index is still -1.
            if (changeInfo.scenarioInstanceIndex != _sharedScenarioInstanceIndex)
            {
                return;
            }

            var controllerActorNumber = GetControllerActorNumber();
            // Skips changes this device made itself; it has already applied them locally.
            if (changeInfo.ownerActorNumber == controllerActorNumber)
            {
                return;
            }

            var identifier = changeInfo.interactableIdentifier;
            var interactableInstance = InteractableUtility.FindInteractableInstance(instances, identifier);
            if (interactableInstance == null)
            {
                // A missing interactable is expected once initialization is done, so the warning
                // is only logged before then.
                if (!_changeReceiver.FinishedInitialization)
                {
                    Debug.LogWarning($"Could not find interactable component with id {identifier} on " +
                                     "explore during initialization.");
                }

                return;
            }

            interactableInstance.OnParameterUpdateReceivedForExplore(changeInfo);
        }

        /// <summary>
        /// Local change types are never sent out. User value changes are evaluated here first, so
        /// this device sees their effect without waiting for the round trip.
        /// </summary>
        private void OnInteractableChanged(JObject change)
        {
            if (!PhotonNetwork.IsConnectedAndReady || !PhotonNetwork.InRoom)
            {
                return;
            }

            // Changes made while paused, stopped or reloaded are dropped and never sent.
            if (_scenarioState != ScenarioState.STARTED)
            {
                return;
            }

            var changeType = (ChangeType)change["changeType"].Value<int>();

            if (ParameterUtility.IsLocalChange(changeType))
            {
                return;
            }

            if (changeType == ChangeType.USER_VALUE)
            {
                var parameters = new List<ParameterInfo> { new ParameterInfo(change) };
                _relationEvaluator.EvaluateConditionsForParameters(parameters,
                    _userSimulatedRelations);
                ScenarioEvaluated?.Invoke(SimulationType.USER_SIMULATED);
            }

            // Tags the outgoing change with the shared index so the receiving side can filter by
            // scenario instance.
            change["scenarioInstanceIndex"] = _sharedScenarioInstanceIndex;

            Debug.Log($"[Scenario] Making request for change: {change}");
            EchoNetwork.RequestParameterUpdate(change);
        }

        private void OnInteractableChangeCanceled(JObject info)
        {
            if (!PhotonNetwork.IsConnectedAndReady || !PhotonNetwork.InRoom)
            {
                return;
            }

            // Unlike OnInteractableChanged, this does not check the scenario state. It uses
            // _relationEvaluator, which is null until the scenario scene has been initialized.
            var cancelationInfo = info.ToObject<ChangeCancelationInfo>();
            _relationEvaluator.EvaluateChangeCancelation(cancelationInfo, _userSimulatedRelations);

            info["scenarioInstanceIndex"] = _sharedScenarioInstanceIndex;

            Debug.Log($"[Scenario] Making request for cancel: {info}");
            EchoNetwork.RequestParameterUpdateCancel(info);
        }

        private static void OnScenarioInitialized()
        {
            EchoExplore.screen.Fade.FadeScreen(true, false, null);
            EchoNetwork.RaiseScenarioInitialized();
        }

        private List<InteractableInstance> GetInteractableListForReceivingChanges(
            ChangeInfo[] changes)
        {
            for (var i = 0; i < changes.Length; i++)
            {
                if (changes[i].changeType == ChangeType.INITIALIZATION_VALUE)
                {
                    return _allInteractableInstances;
                }
            }

            return _scenarioInteractableInstances;
        }

        private static void LogState(string state)
        {
            Debug.Log($"[ScenarioPlayer] Scenario is - {state}");
        }
    }
}
