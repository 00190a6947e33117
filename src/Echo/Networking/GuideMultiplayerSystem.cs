/*
 * Runs the guide side of a Photon session. It connects to the cloud or to a local server, creates
 * the room that explore clients join, and tracks which explores have reached each stage of loading
 * a scenario or returning to the lobby. A Connect call leads to OnConnectedToMaster, which
 * publishes the connection type, then to the lobby join, the lobby scene load and room creation,
 * whose options depend on that connection type. Explores report progress through custom Photon
 * events; each report adds the sender's actor number to a per-stage list and rechecks whether
 * every non-guide player has reported. When a stage is complete for everyone, a SessionUpdate
 * value is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using Echo.Shared;
using Echo.Shared.Api;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.Serialization;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Photon.Pun;
using Photon.Realtime;
using Echo.Shared.Content;
namespace Echo.Networking
{
    /// <summary>
    /// Assumes the guide is actor 1 and every other room member is an explore, so "all explores"
    /// means PlayerCount minus one entries in a stage list.
    /// </summary>
    public class GuideMultiplayerSystem : EchoMultiplayerSystem
    {
        [Header("Debug Options")]
        [SerializeField] private bool _hasFakePlayersConnected;
        /// <summary>
        /// Counts explores that joined since the last disconnect. It goes up on entry, down on
        /// leave, and back to zero in OnDisconnected. Because it is serialized, it can also be seen
        /// in the inspector.
        /// </summary>
        [SerializeField] private int _exploresConnected;

        /// <summary>
        /// Carries the stage-complete signals, and GUIDE_LEFT_ROOM when the guide leaves the room.
        /// </summary>
        public event Action<GuideSessionUpdate> SessionUpdate;
        public event Action<int> ClientEnteredRoom;
        public event Action<int> ClientLeftRoom;
        public event Action<string> CreatedRoom;
        public event Action<ServerConnectionType> ServerConnectionUpdated;

        public bool HasExploresInLobby => _exploresInLobby.Count != 0;
        /// <summary>
        /// Each readiness check compares a stage list with every player except the guide. With the
        /// guide and three explores, PlayerCount is 4 and the list needs 3 entries. These checks
        /// read PhotonNetwork.CurrentRoom, so they are only meaningful while in a room.
        /// </summary>
        public bool ExploresCompletedScenarioPrepareProcess => _exploresCompletedPreparationProcess.Count == PhotonNetwork.CurrentRoom.PlayerCount - 1;
        public bool ExploresLoadedScenarioScene => _exploresLoadedScenarioScene.Count == PhotonNetwork.CurrentRoom.PlayerCount - 1;
        private bool ExploresInitializedScenario => _exploresInitializedScenario.Count == PhotonNetwork.CurrentRoom.PlayerCount - 1;
        public int ExploresConnected => _exploresConnected;
        public bool HasFakePlayersConnected => _hasFakePlayersConnected;
        public bool ExploresLoadedLobbyScene => _exploresInLobby.Count == PhotonNetwork.CurrentRoom.PlayerCount - 1;
        public string SessionId { get; private set; }
        public ScenarioLoadInfo SharedScenarioLoadInfo { get; private set; }
        public ServerConnectionType ServerConnection { get; private set; }
        /// <summary>
        /// Used as the room capacity when the license gives no explore limit; this number includes
        /// the guide.
        /// </summary>
        public const int MAX_ROOM_SIZE = 7;
        /// <summary>
        /// The guide's Photon actor number; OnPlayerPropertiesUpdate only reacts to property
        /// changes from this actor.
        /// </summary>
        public const int GUIDE_ACTOR_NR = 1;

        /// <summary>
        /// Actor numbers of explores that reported each stage. Each list is cleared when its stage
        /// starts, so reports from an earlier run are not counted again.
        /// </summary>
        private readonly List<int> _exploresLoadedScenarioScene = new();
        private readonly List<int> _exploresCompletedPreparationProcess = new();
        private readonly List<int> _exploresInitializedScenario = new();
        private readonly List<int> _exploresInLobby = new();

        /// <summary>
        /// Filled from Photon lobby room-list updates. It supplies the new room's name and, on
        /// cloud connections, its session id.
        /// </summary>
        private readonly RoomList _roomListCache = new();
        /// <summary>
        /// Connection type of the attempt in progress. It is only copied to ServerConnection once
        /// the master server is reached or the client disconnects.
        /// </summary>
        private ServerConnectionType _currentConnectionTarget;

        // Unity

        private void Start()
        {
            // These subscriptions are made once in Start and drive the whole stage flow: EchoGuide
            // reports the guide's own progress, and the Photon event stream carries the explores'
            // reports.
            PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
            EchoGuide.scenarioPlaying.ScenarioStateChanged += OnScenarioStateChanged;
            EchoGuide.voice.StatusChanged += OnVoiceChatStatusChanged;

            EchoGuide.LoadingScenario += OnLoadingScenario;
            EchoGuide.LoadedScenarioScenes += OnPlayerLoadedScenarioScene;
            EchoGuide.PreparingScenario += OnPreparingScenario;

            EchoGuide.ReturningToLobby += OnReturningToLobby;
            EchoGuide.ReturnedToLobby += OnPlayerLoadedLobbyScene;
        }

        // Connect to PUN Server
        
        public void ConnectToCloudServer()
        {
            Debug.Log($"[Multiplayer] Starting Connection with cloud server");

            // ConnectUsingSettings returns false when the attempt could not be started; in that
            // case the target is NONE.
            bool connectionAttemptSuccess = PhotonNetwork.ConnectUsingSettings();
            _currentConnectionTarget = connectionAttemptSuccess ? ServerConnectionType.CLOUD : ServerConnectionType.NONE;
        }
        
        public void ConnectToOfflineServer()
        {
            string ipAddress = ConnectionUtility.GetLocalIpAddress();
            Debug.Log($"[Multiplayer] Starting Connection with offline server");
            
            // Connects to a server at this machine's local address instead of going through the
            // cloud.
            bool connectionAttemptSuccess = PhotonNetwork.ConnectToMaster(ipAddress, 5055, string.Empty);
            _currentConnectionTarget = connectionAttemptSuccess ? ServerConnectionType.OFFLINE : ServerConnectionType.NONE;
        }
        
        public override void OnConnectedToMaster()
        {
            Debug.Log("[Multiplayer] Connected to Master -> Joining Lobby");
            // The connection type must be published before the lobby join. Room creation later
            // reads ServerConnection for the session id and for the VoiceChatReady default.
            UpdateServerConnection();
            base.OnConnectedToMaster();
            PhotonNetwork.JoinLobby();
        }
        
        public override void OnDisconnected(DisconnectCause cause)
        {
            // Clears the target and the explore count, then publishes NONE to listeners through
            // UpdateServerConnection.
            _currentConnectionTarget = ServerConnectionType.NONE;
            _exploresConnected = 0;
            UpdateServerConnection();    
            
            Debug.Log($"Disconnected: {cause}");
            base.OnDisconnected(cause);
        }

        // Room Stuff

        public override void OnJoinedLobby()
        {
            Debug.Log("[Multiplayer] Joined Lobby -> Creating Room");
            // The room is created only after the lobby scene finishes loading, through the
            // callback passed here.
            EchoGuide.LoadLobbyScene(CreatePhotonRoom);
        }

        public override void OnCreatedRoom()
        {
            Debug.Log($"[Multiplayer] Created Room {PhotonNetwork.CurrentRoom.Name}");
            // The room stores the session id encrypted, as written in CreateRoomOptions. It is
            // read back and decrypted before being handed to CreatedRoom listeners.
            SessionId = GuidePUNSession.GetRoomProperty<string>("SessionId");
            SessionId = EncryptionUtility.DecryptString(SessionId);

            CreatedRoom?.Invoke(SessionId);
        }

        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            Debug.Log("[Multiplayer] Room List Update");
            _roomListCache.Update(roomList);
        }

        public override void OnJoinedRoom()
        {
            Debug.Log($"[Multiplayer] Joined Room {PhotonNetwork.CurrentRoom.Name}");
            // Reports the guide's own actor number, so ClientEnteredRoom listeners see the guide
            // as well as each explore.
            ClientEnteredRoom?.Invoke(PhotonNetwork.LocalPlayer.ActorNumber);
            base.OnJoinedRoom();
        }

        public override void OnLeftRoom()
        {
            SessionUpdate?.Invoke(GuideSessionUpdate.GUIDE_LEFT_ROOM);
            Debug.Log("[Multiplayer] Left Room");
            base.OnLeftRoom();
        }

        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            Debug.Log($"[Multiplayer] Player {newPlayer.ActorNumber} entered room");

            // A new explore starts in the lobby scene, so it counts as being in the lobby without
            // sending a lobby event.
            _exploresInLobby.Add(newPlayer.ActorNumber);
            _exploresConnected++;

            ClientEnteredRoom?.Invoke(newPlayer.ActorNumber);
        }

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            Debug.Log($"[Multiplayer] Player {otherPlayer.ActorNumber} left room");

            _exploresInLobby.Remove(otherPlayer.ActorNumber);
            _exploresConnected--;

            // Once a scenario has started, a leaving player lowers the number of reports each
            // stage needs. If the leaver had not reported a stage, the remaining players may now
            // all have reported, so that stage's completion check runs again. If the leaver had
            // reported, its entry is simply removed.
            bool scenarioStarted = GuidePUNSession.GetRoomProperty<bool>("ScenarioIsStarted");
            if (!_exploresCompletedPreparationProcess.Remove(otherPlayer.ActorNumber) && scenarioStarted)
            {
                OnExploreCompletedScenarioPrepareProcess();
            }
            if (!_exploresLoadedScenarioScene.Remove(otherPlayer.ActorNumber) && scenarioStarted)
            {
                OnPlayerLoadedScenarioScene();
            }
            if (!_exploresInitializedScenario.Remove(otherPlayer.ActorNumber) && scenarioStarted)
            {
                OnPlayerInitializedScenarioScene();
            }

            ClientLeftRoom?.Invoke(otherPlayer.ActorNumber);
        }

        public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
        {
            // Only the guide's play mode matters here; other players' property changes and other
            // keys are ignored.
            if (targetPlayer.ActorNumber != GUIDE_ACTOR_NR) return;
            if (!changedProps.TryGetValue("ScenarioPlayMode", out object value)) return;

            // In individual mode with explores present, every avatar except one becomes
            // transparent. The one kept visible is the focused client, or the first occupied
            // spectator view when nothing is focused. Any other mode, or having no explores,
            // clears transparency.
            if ((ScenarioPlayMode)value == ScenarioPlayMode.INDIVIDUAL && _exploresConnected > 0)
            {
                int playerNumberToShow = EchoGuide.spectating.FocusedClientNr;
                if (playerNumberToShow == SpectatorSystem.NO_FOCUSED_CLIENT)
                {
                    playerNumberToShow = EchoGuide.spectating.GetActorOfFirstOccupiedView();
                }

                EchoGuide.players.SetTransparencyForAllExceptPlayer(playerNumberToShow);
            }

            else
            {
                EchoGuide.players.ClearPlayerTransparency();
            }
        }

        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            Debug.Log($"[Multiplayer] Failed to create room -> {message}");
        }

        public void EndConnection()
        {
            PhotonNetwork.Disconnect();
        }

        // API

        public int GetPlayerCountForScenario()
        {
            // Returns 0 when only fake debug players are set, the explore count when explores are
            // connected, and -1 when there are neither. For example, fake players on with 2
            // explores connected returns 2.
            if (_hasFakePlayersConnected && _exploresConnected == 0)
            {
                return 0;
            }
            else if (_exploresConnected > 0)
            {
                return _exploresConnected;
            }
            else
            {
                return -1;
            }
        }

        // Event Handling

        private void OnEvent(EventData data)
        {
            // Event codes are cast to MultiplayerEvent, and any code not listed below is ignored.
            // data.Sender is the actor number of the reporting explore.
            MultiplayerEvent code = (MultiplayerEvent)data.Code;

            switch (code)
            {
                case MultiplayerEvent.EXPLORE_COMPLETED_SCENARIO_DOWNLOAD_PROCESS:
                    _exploresCompletedPreparationProcess.Add(data.Sender);
                    OnExploreCompletedScenarioPrepareProcess();
                    break;

                case MultiplayerEvent.EXPLORE_LOADED_SCENARIO:
                    _exploresLoadedScenarioScene.Add(data.Sender);
                    OnPlayerLoadedScenarioScene();
                    break;
                
                case MultiplayerEvent.EXPLORE_INITIALIZED_SCENARIO_SCENE:
                    _exploresInitializedScenario.Add(data.Sender);
                    OnPlayerInitializedScenarioScene();
                    break;

                case MultiplayerEvent.EXPLORE_LOADDED_LOBBY:
                    _exploresInLobby.Add(data.Sender);
                    OnPlayerLoadedLobbyScene();
                    break;
            }
        }

        // Callbacks

        private void OnScenarioStateChanged(ScenarioState state)
        {
            // The guide's own initialization also triggers the check, because completion needs
            // HasLoadedScenarioScenes on the guide side too.
            if (state == ScenarioState.INITIALIZED_SCENARIO_VALUES)
            {
                OnPlayerInitializedScenarioScene();
            }
        }

        private void OnVoiceChatStatusChanged(VoiceChatStatus newStatus)
        {
            if (newStatus == VoiceChatStatus.CONNECTED)
            {
                // The room flag is set only when the status becomes connected; a later status
                // change does not reset it.
                GuidePUNSession.SetRoomProperty("VoiceChatReady", true);
            }
        }

        // Session properties

        private void OnReturningToLobby()
        {
            // Clears the lobby list before explores report back, so ALL_PLAYERS_LOADED_LOBBY_SCENE
            // fires only on fresh reports. Setting ScenarioIsStarted to false stops
            // OnPlayerLeftRoom from rechecking scenario stages.
            _exploresInLobby.Clear();
            _exploresInitializedScenario.Clear();

            GuidePUNSession.SetRoomProperty("ScenarioIsStarted", false);

            EchoNetwork.ReturnToLobby();
        }

        /// <summary>
        /// Called when the Guide cliect receives 'ExploreCompletedScenarioPrepareProcess' Event from Explore instance
        /// </summary>
        private void OnExploreCompletedScenarioPrepareProcess()
        {
            // Completion fires only when the prepared list matches all explores. This runs on each
            // report and again when a player leaves mid-scenario.
            if (ExploresCompletedScenarioPrepareProcess)
            {
                OnScenarioPreparationProcessCompleted();
            }
        }

        // Explore : Guide Lobby/Scenario Loading Sync

        private void OnPlayerLoadedScenarioScene()
        {
            // Fires only when both the guide and every explore have loaded. It is called from the
            // guide's own LoadedScenarioScenes event and from each explore report, so whichever
            // arrives last raises the update.
            if (EchoGuide.HasLoadedScenarioScenes && ExploresLoadedScenarioScene)
            {
                SessionUpdate?.Invoke(GuideSessionUpdate.ALL_PLAYERS_LOADED_SCENARIO_SCENE);
            }
        }

        private void OnPlayerInitializedScenarioScene()
        {
            // Uses the same two-sided check as scenario scene loading, applied to the
            // initialization stage.
            if (EchoGuide.HasLoadedScenarioScenes && ExploresInitializedScenario)
            {
                SessionUpdate?.Invoke(GuideSessionUpdate.ALL_PLAYERS_INITIALIZED_SCENARIO);
            }
        }

        private void OnPlayerLoadedLobbyScene()
        {
            // Called from the guide's ReturnedToLobby event and from each explore's lobby report;
            // the last of these raises the update.
            if (EchoGuide.HasLoadedLobbyScene && ExploresLoadedLobbyScene)
            {
                SessionUpdate?.Invoke(GuideSessionUpdate.ALL_PLAYERS_LOADED_LOBBY_SCENE);
            }
        }

        private void OnPreparingScenario(ScenarioData scenarioData)
        {
            // Marked as started first, so a player leaving during preparation already triggers the
            // stage rechecks.
            GuidePUNSession.SetRoomProperty("ScenarioIsStarted", true);
            
            // Builds SharedScenarioLoadInfo, which the broadcast below sends, so this call must
            // come first.
            OnScenarioPreparationStart(scenarioData);

            // With the guide alone, no explore will reply, so preparation completes at once.
            if (PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                OnScenarioPreparationProcessCompleted();
            }
            else
            {
                EchoNetwork.PrepareScenario(SharedScenarioLoadInfo);
            }
        }
        
        private void OnScenarioPreparationStart(ScenarioData scenarioData)
        {
            // Cleared before the prepare request goes out, so replies to it are not lost and older
            // replies do not count.
            _exploresCompletedPreparationProcess.Clear();

            SharedScenarioLoadInfo = new ScenarioLoadInfo
            {
                scenarioTitle = scenarioData.scenarioContent.meta.title,
                scenarioIntroText = scenarioData.scenarioContent.meta.introText,
                modelIdentifier = scenarioData.modelIdentifier,
                playMode = EchoGuide.scenarioPlaying.CurrentPlayMode,
            };
        }

        /// <summary>
        /// Called on Guide side when all Explore instances report back that they completed the
        /// process of downloading content needed for a scenario.
        /// </summary>
        private void OnScenarioPreparationProcessCompleted()
        {
            SessionUpdate?.Invoke(GuideSessionUpdate.ALL_EXPLORES_PREPARED_SCENARIO);
        }

        private void OnLoadingScenario()
        {
            RaiseLoadScenarioEvent();
        }

        private void RaiseLoadScenarioEvent()
        {
            // Cleared before the load starts, so only reports for this load are counted.
            _exploresLoadedScenarioScene.Clear();
            EchoNetwork.StartScenarioSceneLoad();
        }

        private RoomOptions CreateRoomOptions()
        {
            // Depends on ServerConnection, which is set when the master server is reached; with no
            // connection type, the session id is null.
            string sessionIdForRoom = GetSessionIdForRoom();
            string organizationColor = EchoGuide.colorPresets.GetOrgColorHex();
            UserInOrganization user = EchoGuide.authentication.currentUser;

            AddressableContentInfo contentCatalogInfo = new AddressableContentInfo
            {
                catalogStorageName = user.storage,
                catalogStorageUrl = user.blob_storage_url,
                catalogStorageSasToken = user.blob_storage_sas_token,
                modelIdentifiers = EchoGuide.models.GetLoadedModelIdentifiers(),
            };

            FileContentInfo fileContentInfo = new FileContentInfo
            {
                organization = user.organization,
                fileStorageName = user.storage,
                fileStorageSasToken = user.blob_storage_sas_token,
                fileStorageEnvironment = user.licensetype,
                fileStorageUrl = user.blob_storage_url,
                apiUrl = user.api_url,
                apiSubscriptionKey = user.api_subscription_key
            };

            // Determine MaxPlayers
            string maxPlayersFromLicense = EchoGuide.licensing.skipLicenseCheck ? "6" : EchoGuide.licensing.GetCustomFieldValue("Concurrent Explore");
            // The license value counts explores, so one is added for the guide: a value of 4 gives
            // a room of 5. A missing or empty value falls back to MAX_ROOM_SIZE, and a non-numeric
            // value makes int.Parse throw.
            int maxPlayers = string.IsNullOrEmpty(maxPlayersFromLicense) ? MAX_ROOM_SIZE : int.Parse(maxPlayersFromLicense) + 1;

            // Session id, color, language and app version are stored encrypted; the two content
            // infos are stored as JSON.
            Hashtable customProperties = new Hashtable
            {
                { "ScenarioIsStarted", false },
                // Offline there is no voice chat to wait for (VoiceChatSystem skips it without internet).
                { "VoiceChatReady", ServerConnection == ServerConnectionType.OFFLINE },
                { "SessionId", EncryptionUtility.EncryptString(sessionIdForRoom) },
                { "OrganisationColor", EncryptionUtility.EncryptString(organizationColor) },
                { "Language", EncryptionUtility.EncryptString(user.language) },
                { "AddressableContentInfo", contentCatalogInfo.ToJson(prettyPrint: true) },
                { "FileContentInfo", fileContentInfo.ToJson(true)},
                { "UsesOrganizationLobby", EchoGuide.UsesOrganizationLobbyScene},
                { "AppVersion", EncryptionUtility.EncryptString(Application.version)},
            };

            RoomOptions roomOptions = new RoomOptions();

            roomOptions.MaxPlayers = (byte)maxPlayers;
            roomOptions.CustomRoomProperties = customProperties;
            // Lobby-visible properties let clients read room state before joining.
            // UsesOrganizationLobby is left out, so it can be read only inside the room.
            roomOptions.CustomRoomPropertiesForLobby = new[] { "ScenarioIsStarted", "VoiceChatReady", "OrganisationColor", "Language", "SessionId", "AppVersion", "AddressableContentInfo", "FileContentInfo" };

            return roomOptions;
        }

        private string GetSessionIdForRoom()
        {
            // Cloud rooms take their session id from the cached room list; offline rooms derive it
            // from the local IP address.
            switch (ServerConnection)
            {
                case ServerConnectionType.CLOUD:
                    return _roomListCache.GetOriginalSessionIdForRoom();
                case ServerConnectionType.OFFLINE:
                    return ConnectionUtility.GetSessionIdFromLocalIpAddress();
                default:
                    return null;
            }
        }

        private void UpdateServerConnection()
        {
            // Copies the pending target into the public property and notifies listeners. This
            // happens both on reaching the master server and on disconnect.
            ServerConnection = _currentConnectionTarget;
            ServerConnectionUpdated?.Invoke(ServerConnection);
        }
        
        private void CreatePhotonRoom()
        {
            RoomOptions roomOptions = CreateRoomOptions();
            // The room name comes from the cached lobby room list. Photon reports the result
            // through OnCreatedRoom or OnCreateRoomFailed.
            PhotonNetwork.CreateRoom(_roomListCache.GetAvailableRoomName(), roomOptions, default, default);
        }
    }
}
