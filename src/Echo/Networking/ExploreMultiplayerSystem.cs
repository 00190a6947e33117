using System;
using System.Collections;
using System.Collections.Generic;
using Echo.Scenario;
using Echo.Shared.Api;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Echo.Networking
{
    public class ExploreMultiplayerSystem : EchoMultiplayerSystem
    {
        [SerializeField] private bool _ignoreSessionId;
        
        public event Action JoinedPhotonLobby;
        public event Action RejoiningLobbyScene;
        public event Action RejoinedLobbyScene;
        public event Action GuideLeftRoom;
        public event Action<ConnectToGuideResult> GuideConnectionStatusChanged;
        public event Action<ScenarioStateChangeRequest> ScenarioStateChangeRequested;
        public event Action<ServerConnectionType> ServerConnectionUpdated;

        public ScenarioLoadInfo SharedScenarioLoadInfo { get; private set; }
        public ServerConnectionType ServerConnection { get; private set; }
        public AddressableContentInfo SharedAddressableInfo { get; private set; }
        public FileContentInfo SharedFileInfo { get; private set; }
        public bool CanUseOrganizationLobby { get; private set; }
        public bool ConnectingToGuide { get; private set; }
        
        private ServerConnectionType _currentConnectionTarget;
        private string _offlineSessionId;
        private readonly RoomList _roomListCache = new RoomList();
        private const string LATEST_CONTENT_ORGANIZATION_NAME_KEY = "LatestContentStorageName";

        private void Start()
        {
            PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
        }

        public void ConnectToCloudServer()
        {
            // Guards only against the same target; switching from offline to cloud is still
            // allowed while a connection is pending.
            if (_currentConnectionTarget == ServerConnectionType.CLOUD)
            {
                Debug.LogWarning("[Multiplayer] Already connecting to cloud server");
                return;
            }
            
            Debug.Log("[Multiplayer] Starting connection with cloud server");
            var isConnecting = PhotonNetwork.ConnectUsingSettings();
            // A failed connect attempt resets the target to NONE so that a later call is not
            // rejected as already connecting.
            _currentConnectionTarget = isConnecting ? ServerConnectionType.CLOUD : ServerConnectionType.NONE;
        }

        public void ConnectToOfflineServerUsingSessionId(string sessionId)
        {
            if (_currentConnectionTarget == ServerConnectionType.OFFLINE)
            {
                Debug.LogWarning("[Multiplayer] Already connecting to offline server");
                return;
            }
            var serverAddress = ConnectionUtility.GetLocalIpAddressFromSessionId(sessionId);
            Debug.Log("[Multiplayer] Starting Connection with offline server");
            var isConnecting = PhotonNetwork.ConnectToMaster(serverAddress, 5055, string.Empty);
            _currentConnectionTarget = isConnecting ? ServerConnectionType.OFFLINE : ServerConnectionType.NONE;
            // Stored even when the connect attempt fails; OnJoinedLobby uses it to join the guide
            // room once an offline lobby is reached.
            _offlineSessionId = sessionId;
        }

        public void ConnectToGuideUsingSessionId(string sessionId, bool withDelay = false)
        {
            ConnectingToGuide = true;
            Debug.Log($"[Multiplayer] Connecting room using session id: {sessionId}");
            if (withDelay)
            {
                StartCoroutine(ConnectToGuideSessionRoutineWithInitialDelay(sessionId));
                return;
            }
            
            StartCoroutine(ConnectToGuideSessionRoutine(sessionId));
        }

        public void EndConnectionWithGuide()
        {
            Debug.Log("[Multiplayer] Leaving Room");
            PhotonNetwork.LeaveRoom();
        }

        public override void OnConnectedToMaster()
        {
            Debug.Log("[Multiplayer] Connected to master server, attempting to join lobby");
            // ServerConnection only takes the target's value once the master server is reached, so
            // listeners never see a connection that has not been made.
            UpdateServerConnectionToCurrentTarget();
            base.OnConnectedToMaster();
            PhotonNetwork.JoinLobby();
        }
        
        public override void OnDisconnected(DisconnectCause cause)
        {
            Debug.Log("[Multiplayer] Disconnected from server");
            // Clearing the target before publishing makes listeners see NONE and lets either
            // Connect method be called again.
            _currentConnectionTarget = ServerConnectionType.NONE;
            UpdateServerConnectionToCurrentTarget();
            base.OnDisconnected(cause);
        }

        public override void OnLeftRoom()
        {
            Debug.Log("[Multiplayer] Left Room");
            EchoExplore.ResetScenesAfterLeavingRoom();
            EchoExplore.images.ClearRuntimeCache();
            EchoExplore.videos.ClearRuntimeCache();
            // Reset so that scenario data from a past session is not reused in the next room.
            SharedScenarioLoadInfo = new ScenarioLoadInfo();
            base.OnLeftRoom();
        }

        public override void OnJoinedLobby()
        {
            Debug.Log("[Multiplayer] Joined Lobby");
            switch (ServerConnection)
            {
                case ServerConnectionType.CLOUD:
                    JoinedPhotonLobby?.Invoke();
                    break;
                case ServerConnectionType.OFFLINE:
                    // On a local server the session id is already known, so the guide room is
                    // joined straight away instead of waiting for the participant to enter a code.
                    ConnectToGuideUsingSessionId(_offlineSessionId, true);
                    break;
            }
        }

        public override void OnJoinedRoom()
        {
            ConnectingToGuide = false;
            Debug.Log("[Multiplayer] Joined room EchoRoom");
            CanUseOrganizationLobby = GuidePUNSession.GetRoomProperty<bool>("UsesOrganizationLobby");
            if (CanUseOrganizationLobby)
            {
                Debug.Log("[Multiplayer] Can use organization lobby, replacing default lobby with organization lobby");
                EchoExplore.ReplaceDefaultLobbyWithOrganizationLobby();
            }
            base.OnJoinedRoom();
        }

        public override void OnJoinRandomFailed(short returnCode, string message)
        {
            Debug.Log($"[Explore] Failed to join room -> {message}");
        }

        public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
        {
            // Only actor 1 is treated as the guide; play mode changes from any other player are
            // ignored.
            if (targetPlayer.ActorNumber != 1) return;
            
            if (!changedProps.TryGetValue("ScenarioPlayMode", out var propValue)) return;
            // In individual play mode the other players are hidden, so EnableAllButLocalPlayer
            // receives false.
            var isIndividualPlayMode = ((int)propValue) == (int)ScenarioPlayMode.INDIVIDUAL;
            EchoExplore.players.EnableAllButLocalPlayer(!isIndividualPlayMode);
        }

        /// <summary>
        /// A master client switch means the guide has left, so the participant leaves the room too
        /// rather than stay with a new master.
        /// </summary>
        public override void OnMasterClientSwitched(Player newMasterClient)
        {
            EndConnectionWithGuide();
            GuideLeftRoom?.Invoke();
        }
        
        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            Debug.Log("[Multiplayer] Room List Update");
            // With _ignoreSessionId set, the first listed room is joined directly and the cache is
            // not updated.
            if (_ignoreSessionId)
            {
                OnIgnoreSessionIdAndJoinFirstRoom(roomList);
                return;
            }
            // The cache keeps the room list used by ConnectToGuideSessionRoutine to find a room by
            // session id.
            _roomListCache.Update(roomList);
        }

        private void OnEvent(EventData data)
        {
            var eventCode = (MultiplayerEvent) data.Code;
            switch (eventCode)
            {
                case MultiplayerEvent.PREPARE_SCENARIO:
                    // The load info must be set before LoadPreScene and the preparation event,
                    // since both may read SharedScenarioLoadInfo.
                    SharedScenarioLoadInfo = JsonConvert.DeserializeObject<ScenarioLoadInfo>((string) data.CustomData);
                    EchoExplore.LoadPreScene();
                    ScenarioStateChangeRequested?.Invoke(ScenarioStateChangeRequest.SCENARIO_PREPARATION_STARTED);
                    break;
                
                case MultiplayerEvent.START_SCENARIO_SCENE_LOAD:
                    ScenarioStateChangeRequested?.Invoke(ScenarioStateChangeRequest.SCENARIO_LOAD_STARTED);
                    break;
                
                case MultiplayerEvent.STARTED_SCENARIO:
                    ScenarioStateChangeRequested?.Invoke(ScenarioStateChangeRequest.SCENARIO_STARTED);
                    break;
                
                case MultiplayerEvent.STOPPED_SCENARIO:
                    ScenarioStateChangeRequested?.Invoke(ScenarioStateChangeRequest.SCENARIO_STOPPED);
                    break;
                
                case MultiplayerEvent.PAUSED_SCENARIO:
                    ScenarioStateChangeRequested?.Invoke(ScenarioStateChangeRequest.SCENARIO_PAUSED);
                    break;
                
                case MultiplayerEvent.CONTINUED_SCENARIO:
                    ScenarioStateChangeRequested?.Invoke(ScenarioStateChangeRequest.SCENARIO_CONTINUED);
                    break;
                
                case MultiplayerEvent.RELOADED_SCENARIO:
                    ScenarioStateChangeRequested?.Invoke(ScenarioStateChangeRequest.SCENARIO_RELOADED);
                    break;
            
                case MultiplayerEvent.RETURN_TO_LOBBY:
                    OnReturnToLobby();
                    break;
            }
        }
        
        private IEnumerator ConnectToGuideSessionRoutineWithInitialDelay(string sessionId)
        {
            // Offline connections reach this path from OnJoinedLobby, which can run before
            // listeners of GuideConnectionStatusChanged are attached.
            yield return null; // Wait 1 Frame to make sure other systems have subscribed to events
            yield return ConnectToGuideSessionRoutine(sessionId);
        }

        private IEnumerator ConnectToGuideSessionRoutine(string sessionId)
        {
            var encodedId = EncryptionUtility.EncryptString(sessionId);
            // The session id is encrypted before lookup because rooms advertise it only in
            // encrypted form, so the match is on ciphertext; an unknown or not yet listed id ends
            // as INVALID_SESSION_ID.
            var compatibleRoom = _roomListCache.FindRoomWithCustomProperty("SessionId", encodedId);
            if (compatibleRoom == null)
            {
                GuideConnectionStatusChanged?.Invoke(ConnectToGuideResult.INVALID_SESSION_ID);
                ConnectingToGuide = false;
                yield break;
            }

            if (!DetermineRoomValidity(compatibleRoom, out var error))
            {
                GuideConnectionStatusChanged?.Invoke(error);
                ConnectingToGuide = false;
                yield break;
            }
            var addressableJson = GuidePUNSession.GetProperty<string>(compatibleRoom, "AddressableContentInfo");
            SharedAddressableInfo = AddressableContentInfo.FromJson(addressableJson, true);
            var content = EchoExplore.content;
            // Download size must be measured before DetermineContentValidity, which reads
            // LatestContentDownloadSize to decide whether content is out of date.
            yield return content.DetermineContentDownloadSize(SharedAddressableInfo);
            
            var fileJson = GuidePUNSession.GetProperty<string>(compatibleRoom, "FileContentInfo");
            SharedFileInfo = FileContentInfo.FromJson(fileJson, true);
            var sharedUser = new UserInOrganization(SharedFileInfo);
            
            // Any pending content download or organisation change refuses the join as
            // CONTENT_MISMATCH, so the participant must update content and then retry.
            if (!DetermineContentValidity(sharedUser, content))
            {
                GuideConnectionStatusChanged?.Invoke(ConnectToGuideResult.CONTENT_MISMATCH);
                ConnectingToGuide = false;
                yield break;
            }

            var hexColorCode = EncryptionUtility.DecryptString(GuidePUNSession.GetProperty<string>(compatibleRoom, "OrganisationColor"));
            if (ColorUtility.TryParseHtmlString($"#{hexColorCode}", out var color))
            {
                EchoExplore.colorPresets.SetOrganizationColor(color);
            }
            else
            {
                Debug.LogWarning($"No valid organisation color found for session {sessionId}, html color: {hexColorCode}");
            }

            var lang = EncryptionUtility.DecryptString(GuidePUNSession.GetProperty<string>(compatibleRoom, "Language"));
            EchoExplore.localization.SetLanguage(lang);

            var caching = EchoExplore.caching;
            var images = EchoExplore.images;
            var videos = EchoExplore.videos; 
            images.InitializeRuntimeCache(sharedUser, caching);
            videos.InitializeRuntimeCache(sharedUser, caching);
            yield return images.DownloadRoutineParallel(sharedUser, ImageType.UserUploadedImage);
            yield return videos.DownloadRoutineParallel(sharedUser, VideoType.UserUploadedVideo);
            
            // Joining happens only after colour, language and user media are set up, so the room
            // scene never starts without them; SUCCESS is reported when the join is requested,
            // before OnJoinedRoom confirms it.
            PhotonNetwork.JoinRoom(compatibleRoom.Name);
            GuideConnectionStatusChanged?.Invoke(ConnectToGuideResult.SUCCESS);
        }

        public void DisablePlayerEnabledStateIfIndividualPlayMode()
        {
            if (!GuidePUNSession.TryGetGuideProperty<ScenarioPlayMode>("ScenarioPlayMode",
                out var playMode))
            {
                return;
            }
            
            if (playMode == ScenarioPlayMode.INDIVIDUAL)
            {
                EchoExplore.players.EnableAllButLocalPlayer(false);
            }
        }
        
        /// <summary>
        /// Checks run in a fixed order and the first failure wins: version, capacity, scenario
        /// started, then voice chat readiness.
        /// </summary>
        private bool DetermineRoomValidity(RoomInfo room, out ConnectToGuideResult error)
        {
            error = ConnectToGuideResult.SUCCESS;
            var roomAppVersion = EncryptionUtility.DecryptString(
                GuidePUNSession.GetProperty<string>(room, "AppVersion"));
            var appVersion = Application.version;
            // Versions must match exactly; the room's version is decrypted before comparison.
            if (roomAppVersion != appVersion)
            {
                error = ConnectToGuideResult.APP_VERSION_MISMATCH;
                return false;
            }
            
            // Equality is used, so a full room is any room whose player count has reached its
            // maximum.
            if (room.PlayerCount == room.MaxPlayers)
            {
                error = ConnectToGuideResult.MAX_PLAYERS_REACHED;
                return false;
            }

            var scenarioIsStarted = (bool) room.CustomProperties["ScenarioIsStarted"];
            if (scenarioIsStarted)
            {
                error = ConnectToGuideResult.SCENARIO_ALREADY_STARTED;
                return false;
            }
            
            // Voice chat not yet ready is reported as the session still being prepared, so the
            // participant can retry later.
            var voiceChatReady = ((bool) room.CustomProperties["VoiceChatReady"]);
            if (!voiceChatReady)
            {
                error = ConnectToGuideResult.SESSION_BEING_PREPARED;
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Returns true only when the organisation is unchanged and nothing is left to download.
        /// </summary>
        private bool DetermineContentValidity(UserInOrganization sharedUser, ContentSystem content)
        {
            // TryUpdateValue stores the new organisation name and reports whether it differed, so
            // the change is detected once; the next attempt with the same organisation passes this
            // check.
            var organizationHasChanged = PlayerPrefUtility.TryUpdateValue(LATEST_CONTENT_ORGANIZATION_NAME_KEY,
                sharedUser.organization, out var lastOrganization);
            var contentToDownload = content.LatestContentDownloadSize > 0;
            if (organizationHasChanged || contentToDownload)
            {
                Debug.Log("[ExploreMultiplayer] Content update detected.");
                if (organizationHasChanged)
                {
                    Debug.Log($"[ExploreMultiplayer] Changed content organization from {lastOrganization} to {sharedUser.organization}. Clearing cache.");
                    EchoExplore.images.ClearRuntimeCache();
                    EchoExplore.videos.ClearRuntimeCache();
                    // The previous organisation's cached files and resource locations are removed
                    // so content from two organisations is never mixed.
                    EchoExplore.caching.DeleteOrganisationCacheFolder(lastOrganization);
                    AddressableUtility.ClearResourceLocationCache(lastOrganization);
                }
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// What is unloaded depends on the state: a loaded or stopped scenario reloads a lobby
        /// scene and announces the rejoin after it loads, while other states announce it at once.
        /// </summary>
        private void OnReturnToLobby()
        {
            RejoiningLobbyScene?.Invoke();
            if (EchoExplore.CurrentState == ExploreState.LOADED_SCENARIO || EchoExplore.CurrentState == ExploreState.STOPPED_SCENARIO)
            {
                EchoExplore.UnloadScenarioScenes();
                
                // The organisation lobby is used only if the room allowed it on join.
                if (CanUseOrganizationLobby)
                {
                    EchoExplore.LoadOrganizationLobbyScene(OnRejoinedLobby);
                    return;
                }
                EchoExplore.LoadDefaultLobbyScene(OnRejoinedLobby);
                return;
            }
            
            // A prepared but not started scenario has only its pre-scene loaded, so only that is
            // unloaded.
            if (EchoExplore.CurrentState == ExploreState.PREPARED_SCENARIO)
            {
                EchoExplore.UnloadPreScene();
            }
            
            RejoinedLobbyScene?.Invoke();
        }
        
        /// <summary>
        /// Only the first room in the update is considered; an empty list does nothing and waits
        /// for the next update.
        /// </summary>
        private void OnIgnoreSessionIdAndJoinFirstRoom(List<RoomInfo> roomList)
        {
            if (roomList.Count == 0)
            {
                return;
            }
            var firstRoom = roomList[0];
            // Unlike the session id path, this path checks neither version nor voice chat
            // readiness before joining.
            if (firstRoom.Name.StartsWith("EchoRoom"))
            {
                if (firstRoom.PlayerCount == firstRoom.MaxPlayers)
                {
                    Debug.LogWarning("[Multiplayer] Found room but it was full.");
                    GuideConnectionStatusChanged?.Invoke(ConnectToGuideResult.MAX_PLAYERS_REACHED);
                    return;
                }
                
                var scenarioIsStarted = (bool) firstRoom.CustomProperties["ScenarioIsStarted"];
                if (scenarioIsStarted)
                {
                    Debug.LogWarning("[Multiplayer] Found room but the scenario has started.");
                    GuideConnectionStatusChanged?.Invoke(ConnectToGuideResult.SCENARIO_ALREADY_STARTED);
                    return;
                }
                PhotonNetwork.JoinRoom(firstRoom.Name);
                return;
            }
            Debug.Log("[Multiplayer] Found room with different name -> This should not happen.");
        }

        private void OnRejoinedLobby()
        {
            // RejoinedLobbyScene and the lobby-loaded signal are raised only after the fade
            // completes, so listeners act on a visible lobby.
            EchoExplore.screen.Fade.FadeScreen(true, false, () =>
            {
                RejoinedLobbyScene?.Invoke();
                EchoNetwork.RaiseLobbyLoadedForExplore();
            });
        }

        private void UpdateServerConnectionToCurrentTarget()
        {
            ServerConnection = _currentConnectionTarget;
            ServerConnectionUpdated?.Invoke(ServerConnection);
        }
    }

    /// <summary>
    /// Holds storage and API settings for an organisation; it travels as a room property in
    /// encrypted JSON.
    /// </summary>
    public struct FileContentInfo
    {
        public string organization;
        public string fileStorageName;
        public string fileStorageSasToken;
        public string fileStorageEnvironment;
        public string fileStorageUrl;
        public string apiUrl;
        public string apiSubscriptionKey;
        
        /// <summary>
        /// With encrypt true the whole JSON string is encrypted, and FromJson must be called with
        /// encrypted true to read it back.
        /// </summary>
        public string ToJson(bool encrypt)
        {
            var json = JsonConvert.SerializeObject(this);
            if (encrypt)
            {
                json = EncryptionUtility.EncryptString(json);
            }
            return json;
        }
        
        public static FileContentInfo FromJson(string jsonString, bool encrypted)
        {
            if (encrypted)
            {
                jsonString = EncryptionUtility.DecryptString(jsonString);
            }
            return JsonConvert.DeserializeObject<FileContentInfo>(jsonString);
        }
    }
}
