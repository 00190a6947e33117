using System;
using System.Collections.Generic;
using Echo.Scenario;
using Newtonsoft.Json;
using Photon.Pun;
using UnityEngine;

namespace Echo.Networking
{
    /// <summary>
    /// Guide-side coordinator for a networked scenario session: waits for every client to report
    /// synchronization ready, then initializes and loads the scenario, and forwards local scenario
    /// state changes to the network.
    /// </summary>
    public class ScenarioNetworkPlayer : MonoBehaviour
    {
        [SerializeField] private ScenarioPlayer _scenarioPlayer;

        /// <summary>
        /// Actor numbers that reported ready. Compared by count against the room's player count, so
        /// a duplicate report from one actor counts twice.
        /// </summary>
        private readonly List<int> _playersSynchronizationReady = new List<int>();
        /// <summary>
        /// Maps each non-master actor number to its scenario instance index in individual play
        /// mode. Rebuilt whenever the linked instance is set for the play mode.
        /// </summary>
        private readonly Dictionary<int, int> _individualScenarioInstanceIndices = new Dictionary<int, int>();
        /// <summary>
        /// Instance indices reloaded since the last restart. Cleared on every restart.
        /// </summary>
        private readonly List<int> _scenarioInstancesReloaded = new List<int>();

        private GameObject _scenarioSynchronizer;
        private ScenarioPointer _scenarioPointer;

        /// <summary>
        /// Subscribing in Awake means network events and state changes are handled even before
        /// Start runs.
        /// </summary>
        private void Awake()
        {
            PhotonNetwork.NetworkingClient.EventReceived += OnNetworkEvent;
            _scenarioPlayer.ScenarioStateChanged += OnScenarioStateChanged;
        }

        /// <summary>
        /// These subscriptions go to EchoGuide systems, so they are made in Start rather than
        /// Awake.
        /// </summary>
        private void Start()
        {
            EchoGuide.LoadingScenario += OnLoadingScenario;
            EchoGuide.ReturningToLobby += OnReturningToLobby;
            EchoGuide.multiplayer.SessionUpdate += OnSessionUpdate;
            EchoGuide.multiplayer.CreatedRoom += OnCreatedRoom;
        } 

        /// <summary>
        /// Only valid in individual play mode, and only for an actor that has an instance index.
        /// Otherwise it logs a warning and leaves the linked instance unchanged.
        /// </summary>
        public void SetLinkedScenarioInstance(int newActorNumber)
        {
            if (_scenarioPlayer.CurrentPlayMode != ScenarioPlayMode.INDIVIDUAL)
            {
                Debug.LogWarning("Trying to set the rendered scenario instance for an individual explore in group play mode.");
                return;
            }

            if (!_individualScenarioInstanceIndices.ContainsKey(newActorNumber))
            {
                Debug.LogWarning($"Trying to set the rendered scenario instance for an explore that is not in the session. Actor number: {newActorNumber}");
                return;
            }

            int newInstanceIndex = _individualScenarioInstanceIndices[newActorNumber];
            _scenarioPlayer.SetLinkedScenarioInstance(newInstanceIndex);
        }

        /// <summary>
        /// Toggles the shared pointer. Enable is set to the opposite of the current visibility, so
        /// a click on a visible pointer hides it. The state travels as a guide player property that
        /// explores read.
        /// </summary>
        public void RaisePointerClickedEvent(ScenarioPointerEventData data)
        {
            // The pointer exists only after this client creates a room, and it is cleared when the
            // guide leaves.
            if (_scenarioPointer == null)
            {
                Debug.LogWarning("Can't click the scenario pointer. It is not active.");
                return;
            }

            data.enable = !_scenarioPointer.IsActive;
            string json = data.ToJson();
            GuidePUNSession.SetGuideProperty("ScenarioPointerPosition", json);
        }

        /// <summary>
        /// Clears the reload record before restarting. Individual mode restarts from instance 0.
        /// </summary>
        public void RestartScenarioBasedOnPlayMode()
        {
            switch (_scenarioPlayer.CurrentPlayMode)
            {
                case ScenarioPlayMode.GROUP:
                    _scenarioInstancesReloaded.Clear();
                    _scenarioPlayer.RestartScenario();
                    break;
                case ScenarioPlayMode.INDIVIDUAL:
                    _scenarioInstancesReloaded.Clear();
                    _scenarioPlayer.RestartScenario(0);
                    break;
            }
        }

        private void OnSessionUpdate(GuideSessionUpdate update)
        {
            switch (update)
            {
                // The synchronizer is created only once every player has loaded the scenario
                // scene. Its Start then reports readiness.
                case GuideSessionUpdate.ALL_PLAYERS_LOADED_SCENARIO_SCENE:
                    Debug.Log("[Guide] All players loaded scenario scene. Starting synchronization.");
                    CreateSynchronizerGameObject();
                    break;
                // The pointer reference is dropped, so later pointer calls must handle null.
                // RaisePointerClickedEvent and DisableScenarioPointerIfActive both check for it.
                case GuideSessionUpdate.GUIDE_LEFT_ROOM:
                    _scenarioPointer = null;
                    _playersSynchronizationReady.Clear();
                    break;
            }
        }

        private void OnCreatedRoom(string sessionId)
        {
            CreatePointerGameObject();
        }

        private void OnLoadingScenario()
        {
            DisableScenarioPointerIfActive();
        }

        private void OnReturningToLobby()
        {
            DisableScenarioPointerIfActive();
        }

        /// <summary>
        /// Publishes the disabled state only when the pointer is visible, which avoids rewriting
        /// the property on every scene change.
        /// </summary>
        private void DisableScenarioPointerIfActive()
        {
            if (_scenarioPointer == null || !_scenarioPointer.IsActive) return;

            string json = ScenarioPointerEventData.Disabled.ToJson();
            GuidePUNSession.SetGuideProperty("ScenarioPointerPosition", json);
        }
        
        /// <summary>
        /// Runs once the ready count matches the room's player count. Initialize must run before
        /// the linked instance is chosen, and LoadScenario must come last.
        /// </summary>
        private void OnAllClientsReadyForSynchronization()
        {
            Debug.Log("[Guide] All clients ready for synchronization, initializing scenario.");

            var scenario = EchoGuide.scenarios.SelectedScenario;
            var interactables = EchoGuide.interactables.loadedInteractables;
            var amountOfPlayers = EchoGuide.multiplayer.GetPlayerCountForScenario();

            _scenarioPlayer.Initialize(scenario, interactables, amountOfPlayers);
            SetLinkedScenarioInstanceForCurrentPlayMode();
            _scenarioPlayer.LoadScenario();
        }
        
        /// <summary>
        /// With no explores connected, instance 0 is always used. In individual mode the focused
        /// client is preferred, and -1 falls back to the first occupied view.
        /// </summary>
        private void SetLinkedScenarioInstanceForCurrentPlayMode()
        {
            if (EchoGuide.multiplayer.ExploresConnected == 0)
            {
                Debug.Log("[Network] No explores connected, setting linked scenario instance to 0.");
                _scenarioPlayer.SetLinkedScenarioInstance(0);
                return;
            }

            switch (_scenarioPlayer.CurrentPlayMode)
            {
                case ScenarioPlayMode.GROUP:
                    _scenarioPlayer.SetLinkedScenarioInstance(0);
                    break;
                case ScenarioPlayMode.INDIVIDUAL:
                    InitializeIndividualScenarioInstanceIndices();
                    
                    int actor = EchoGuide.spectating.FocusedClientNr;
                    if (actor == SpectatorSystem.NO_FOCUSED_CLIENT)
                    {
                        int actorOfFirstOccupiedView = EchoGuide.spectating.GetActorOfFirstOccupiedView();
                        SetLinkedScenarioInstance(actorOfFirstOccupiedView);
                    }
                    else
                    {
                        SetLinkedScenarioInstance(actor);
                    }
                    
                    break;
            }
        }
        
        /// <summary>
        /// The instances resulting from a restart are indexed from 0 to n, where n is the amount of connected explores.
        /// </summary>
        private void InitializeIndividualScenarioInstanceIndices()
        {
            _individualScenarioInstanceIndices.Clear();
            int index = 0;
            foreach (var player in PhotonNetwork.CurrentRoom.Players.Values)
            {
                if (player.IsMasterClient) continue;
                
                _individualScenarioInstanceIndices.Add(player.ActorNumber, index);
                index++;
            }
        }

        /// <summary>
        /// Every room event reaches this handler. Codes that are not handled here are ignored.
        /// </summary>
        private void OnNetworkEvent(ExitGames.Client.Photon.EventData data)
        {
            var multiplayerEvent = (MultiplayerEvent) data.Code;
            switch (multiplayerEvent)
            {
                case MultiplayerEvent.REQUEST_PARAMETER_UPDATE:
                    OnParameterUpdateRequest((string)data.CustomData);
                    break;
                case MultiplayerEvent.REQUEST_PARAMETER_UPDATE_CANCEL:
                    OnParameterUpdateCancelRequest((string) data.CustomData);
                    break;
                case MultiplayerEvent.REQUEST_SCENARIO_RELOAD:
                    OnScenarioReloadRequest((int)data.CustomData);
                    break;
                case MultiplayerEvent.CLIENT_SYNCHRONIZATION_READY:
                    OnClientSynchronizationReady(data.Sender);
                    break;
                case MultiplayerEvent.RETURN_TO_LOBBY:
                    OnReturnToLobby();
                    break;
            }
        }

        private void OnParameterUpdateRequest(string customData)
        {
            var changeInfo = JsonConvert.DeserializeObject<ChangeInfo>(customData);
            _scenarioPlayer.RequestScenarioChanges(changeInfo);
        }

        private void OnParameterUpdateCancelRequest(string customData)
        {
            var cancelInfo = JsonConvert.DeserializeObject<ChangeCancelationInfo>(customData);
            _scenarioPlayer.RequestChangeCancelation(cancelInfo);
        }
        
        private void OnScenarioReloadRequest(int instanceIndex)
        {
            // In individual mode, a reload is refused when more than one explore has an instance.
            if (_scenarioPlayer.CurrentPlayMode == ScenarioPlayMode.INDIVIDUAL && _individualScenarioInstanceIndices.Count > 1)
            {
                Debug.LogWarning("Reloading scenario for individual play mode is not yet supported when there are multiple explores.");
                return;
            }
            
            _scenarioInstancesReloaded.Add(instanceIndex);
            _scenarioPlayer.ReloadScenario(instanceIndex);
        }

        /// <summary>
        /// Readiness counts include the guide itself, because this app's own synchronizer also
        /// raises the ready event.
        /// </summary>
        private void OnClientSynchronizationReady(int actorNumber)
        {
            _playersSynchronizationReady.Add(actorNumber);
            if (_playersSynchronizationReady.Count == PhotonNetwork.CurrentRoom.PlayerCount)
            {
                OnAllClientsReadyForSynchronization();
            }
        }

        /// <summary>
        /// Clears the ready list so the next scenario load waits for fresh reports from every
        /// client.
        /// </summary>
        private void OnReturnToLobby()
        {
            PhotonNetwork.Destroy(_scenarioSynchronizer);
            _playersSynchronizationReady.Clear();
        }

        /// <summary>
        /// Mirrors each local scenario state onto the network. States not listed here are not
        /// broadcast.
        /// </summary>
        private void OnScenarioStateChanged(ScenarioState newState)
        {
            switch (newState)
            {
                case ScenarioState.INITIALIZING_DEFAULT_VALUES:
                    OnInitializingScenario();
                    break;
                case ScenarioState.INITIALIZED_SCENARIO_VALUES:
                    RaiseInitializedEvent();
                    break;
                case ScenarioState.STARTED:
                    EchoNetwork.StartScenario();
                    break;
                case ScenarioState.PAUSED:
                    EchoNetwork.PauseScenario();
                    break;
                case ScenarioState.CONTINUED:
                    EchoNetwork.ContinueScenario();
                    break;
                case ScenarioState.RELOADED:
                    EchoNetwork.RaiseReloadedScenario();
                    break;
                case ScenarioState.STOPPED:
                    EchoNetwork.StopScenario();
                    break;
            }
        }

        private void OnInitializingScenario()
        {
            EchoNetwork.RaiseScenarioInitializing(_scenarioPlayer.GetRelations(SimulationType.USER_SIMULATED));
        }

        /// <summary>
        /// Individual mode also sends the actor-to-instance map, so each explore can find its own
        /// instance.
        /// </summary>
        private void RaiseInitializedEvent()
        {
            string[] scenarioInteractableIdentifiers = _scenarioPlayer.GetScenarioInteractableIdentifiers();
            
            switch (_scenarioPlayer.CurrentPlayMode)
            {
                case ScenarioPlayMode.GROUP:
                    EchoNetwork.RaiseInitializationEventForGroupPlayMode(scenarioInteractableIdentifiers);
                    break;
                case ScenarioPlayMode.INDIVIDUAL:
                    EchoNetwork.RaiseInitializationEventForIndividualPlayMode(scenarioInteractableIdentifiers, _individualScenarioInstanceIndices);
                    break;
                default:
                    // Any play mode other than group or individual is treated as an error here.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private void CreatePointerGameObject()
        {
            var position = new Vector3(0, 0, 0);
            var rotation = Quaternion.identity;
            // A room object belongs to the room rather than this player, so it survives this
            // player's ownership changes. The pointer is created once per created room.
            var pointerGameObject = PhotonNetwork.InstantiateRoomObject("ScenarioPointer", position, rotation, 0);
            EchoGuide.MoveGameObjectToScene(pointerGameObject);
            _scenarioPointer = pointerGameObject.GetComponent<ScenarioPointer>();
        }
        
        private void CreateSynchronizerGameObject()
        {
            var position = new Vector3(0, 0, 0);
            var rotation = Quaternion.identity;
            // The synchronizer is a room object too, and it is destroyed on return to lobby.
            _scenarioSynchronizer = PhotonNetwork.InstantiateRoomObject("ScenarioSynchronizer", position, rotation, 0);
            EchoGuide.MoveGameObjectToScene(_scenarioSynchronizer);
        }
    }
}
