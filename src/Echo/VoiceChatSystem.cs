/*
 * Brings voice chat up alongside the main multiplayer room, provided there is an internet
 * connection. The Photon Voice client connects, then meets others in a voice room named after that
 * room's SessionId: the guide creates the voice room and explorers join it. On joining, the guide
 * publishes its disabled flag as a room property and explorers read it back, then a LocalVoice is
 * added and the status becomes CONNECTED. Remote speakers become RemoteVoice entries as Photon
 * links them, and changes to the "VoiceChatDisabled" and "MutedVoices" room properties are applied
 * to the voices. Status changes and voice list changes are raised as events.
 */
using Echo.Audio;
using Echo.Networking;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Voice.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Echo
{
    public class VoiceChatSystem : EchoSystem, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        [Header("Settings")]
        [SerializeField]
        [Tooltip("Whether to use the voice chat system.")]
        private bool _useVoiceChat = true;

        /// <summary>
        /// Defaults to true, so voices start disabled until told otherwise. On the guide this value
        /// is published to the room on join. On explorers it is overwritten from the room property.
        /// Each newly created voice takes its current value.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_muted")]
        [Tooltip("Whether the voice chat should be disabled.")]
        private bool _disabled = true;

        [Header("Runtime")]
        [SerializeField]
        private List<Voice> _voices = new List<Voice>();

        [Header("References")]
        [SerializeField]
        private UnityVoiceClient _voiceClient;

        [SerializeField]
        private Recorder _recorder;

        [SerializeField]
        private AudioDeviceProvider _deviceProvider;

        private LocalVoice _localVoice;

        /// <summary>
        /// A remote speaker with actor number 1 is labelled as the guide. Other speakers are
        /// numbered from their actor number minus one, so actor 3 shows as "Explorer (2)".
        /// </summary>
        private const int GUIDE_PLAYER_ID = 1;

        private MutedVoiceList _mutedVoices;

        public VoiceChatStatus Status { get; private set; }

        public Recorder LocalRecorder => _recorder;

        public VoiceInteractor LocalVoiceInteractor { get; private set; }

        public event Action<VoiceChatStatus> StatusChanged;

        public event Action<Voice> VoiceAdded;

        public event Action<Voice> VoiceRemoved;

        private void Awake()
        {
            // Created in Awake so it exists even when voice chat is turned off. Its device name
            // and sensitivity are only initialised in Start when voice chat is used.
            LocalVoiceInteractor = new VoiceInteractor(_deviceProvider, _recorder);
        }

        private void Start()
        {
            // When this returns early nothing is subscribed. OnDestroy checks the same flag to
            // skip unsubscribing, so the two stay paired only while the flag keeps its value.
            if (!_useVoiceChat)
            {
                Debug.Log("[Voice] Skipping voice chat initialization.");
                return;
            }
            Debug.Log("[Voice] Initializing voice chat.");

            EchoMultiplayerSystem multiplayer = EchoApp.GetSharedSystem<EchoMultiplayerSystem>();
            multiplayer.JoinedRoom += OnJoinedGuidePUNSession;
            multiplayer.LeftRoom += OnLeftGuidePUNSession;

            _voiceClient.Client.AddCallbackTarget(this);
            _voiceClient.SpeakerLinked += OnSpeakerLinked;

            // MuteVoice only reaches this object after the status is CONNECTED, which cannot
            // happen before these subscriptions start the connection.
            _mutedVoices = new MutedVoiceList(_voiceClient);

            LocalVoiceInteractor.InitializeDeviceName();
            LocalVoiceInteractor.InitializeMicrophoneSensitivity();
        }

        private void Update()
        {
            foreach (Voice voice in _voices)
            {
                voice.UpdateEvents();
            }
        }

        private void OnDestroy()
        {
            if (_useVoiceChat)
            {
                _voiceClient.Client.RemoveCallbackTarget(this);
                _voiceClient.SpeakerLinked -= OnSpeakerLinked;

                EchoMultiplayerSystem multiplayer = EchoApp.GetSharedSystem<EchoMultiplayerSystem>();
                multiplayer.JoinedRoom -= OnJoinedGuidePUNSession;
                multiplayer.LeftRoom -= OnLeftGuidePUNSession;
            }
        }

        /// <summary>
        /// A true value disables voice chat for everyone. Only the room property is written here.
        /// The voices themselves change when OnRoomPropertiesUpdate handles that property.
        /// </summary>
        public void DisableVoiceChat(bool value)
        {
            if (!EchoGuide.IsGuideApplication)
            {
                Debug.LogWarning("[Voice] Only the guide can enable/disable voices.");
                return;
            }

            if (Status != VoiceChatStatus.CONNECTED)
            {
                Debug.LogWarning("[Voice] Cannot enable/disable voices. Not connected to voice chat.");
                return;
            }

            SetDisabledRoomPropertyForGuide(value);
        }

        public void MuteVoice(int playerId, bool value)
        {
            if (!EchoGuide.IsGuideApplication)
            {
                Debug.LogWarning("[Voice] Only the guide can mute/unmute voices.");
                return;
            }

            if (Status != VoiceChatStatus.CONNECTED)
            {
                Debug.LogWarning("[Voice] Cannot mute/unmute voice. Not connected to voice chat.");
                return;
            }

            _mutedVoices.Update(playerId, value);
        }

        /// <summary>
        /// Names are returned in the provider's device order. The result is an empty array when
        /// there are no devices.
        /// </summary>
        public string[] GetDeviceDisplayNames()
        {
            List<string> names = new List<string>();
            foreach (AudioDeviceInfo deviceInfo in _deviceProvider.devices)
            {
                names.Add(deviceInfo.displayName);
            }
            return names.ToArray();
        }

        #region Voice Connection Callbacks

        public void OnConnected() { /* noop */ }

        public void OnConnectedToMaster()
        {
            // The room name comes from the main session, so the guide and the explorers target the
            // same voice room.
            EnterRoomParams options = CreateVoiceRoomParameters();

            switch (EchoApp.Type)
            {
                case EchoAppType.GUIDE:
                    // Only the Guide has the authority to create and join a room.
                    _voiceClient.Client.OpCreateRoom(options);
                    break;

                case EchoAppType.EXPLORE:
                    // Explorers always join the Guide's voice session.
                    _voiceClient.Client.OpJoinRoom(options);
                    break;
            }

            SetStatus(VoiceChatStatus.CONNECTING);
        }

        public void OnDisconnected(DisconnectCause cause)
        {
            // Every disconnect lands here, including the one requested when leaving the main
            // session.
            SetStatus(VoiceChatStatus.UNINITIALIZED);

            Debug.Log($"[Voice] Disconnected from voice chat. Cause: {cause}");
        }

        public void OnRegionListReceived(RegionHandler regionHandler) { /* noop */ }

        public void OnCustomAuthenticationResponse(Dictionary<string, object> data) { /* noop */ }

        public void OnCustomAuthenticationFailed(string debugMessage) { /* noop */ }

        #endregion Voice Connection Callbacks

        #region Matchmaking Callbacks

        public void OnFriendListUpdate(List<FriendInfo> friendList) { /* noop */ }

        public void OnCreatedRoom() { /* noop */ }

        public void OnCreateRoomFailed(short returnCode, string message) { /* noop */ }

        public void OnJoinedRoom()
        {
            // The disabled state is settled first so the local voice is created with the room's
            // value. Explorers rely on the guide having already written "VoiceChatDisabled". The
            // status is set last, so listeners reacting to CONNECTED can already call
            // DisableVoiceChat or MuteVoice.
            SetOrGetDisabledStateFromRoom();
            AddLocalVoice();
            SetStatus(VoiceChatStatus.CONNECTED);

            Debug.Log("[Voice] Joined voice chat room.");
        }

        public void OnJoinRoomFailed(short returnCode, string message)
        {
            SetStatus(VoiceChatStatus.DISCONNECTED);

            Debug.Log($"[Voice] Failed to join voice chat room. Return code: {returnCode}. Message: {message}");
        }

        public void OnJoinRandomFailed(short returnCode, string message) { /* noop */ }

        public void OnLeftRoom()
        {
            // Entries are dropped without raising VoiceRemoved, and _localVoice keeps its
            // reference.
            _voices.Clear();
        }

        #endregion Matchmaking Callbacks

        #region In Room Callbacks

        public void OnPlayerEnteredRoom(Player newPlayer) { /* noop */ }

        public void OnPlayerLeftRoom(Player otherPlayer)
        {
            // Removes the voice whose playerId equals the leaving player's actor number, if one is
            // present.
            RemoveVoice(otherPlayer.ActorNumber);
        }

        public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
        {
            // Values are cast directly, so "VoiceChatDisabled" must hold a bool and "MutedVoices"
            // an int array. Either key may arrive alone in an update.
            if (propertiesThatChanged.TryGetValue("VoiceChatDisabled", out object disabledValue))
            {
                DisableLocalVoice((bool)disabledValue);
            }

            if (propertiesThatChanged.TryGetValue("MutedVoices", out object mutedValue))
            {
                UpdateLocalVoiceMutedState((int[])mutedValue);
            }
        }

        public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { /* noop */ }

        public void OnMasterClientSwitched(Player newMasterClient) { /* noop */ }

        #endregion In Room Callbacks

        private void OnJoinedGuidePUNSession()
        {
            bool isConnectedToInternet = EchoApp.GetSharedSystem<ConnectionSystem>().HasConnection;

            // When there is no connection, the status is left unchanged and this class does not
            // try again.
            if (isConnectedToInternet)
            {
                _voiceClient.ConnectUsingSettings();
                Debug.Log("[Voice] Connecting to voice chat.");
                return;
            }

            Debug.Log("[Voice] Skipping voice chat connection. No internet connection.");
        }

        private void OnLeftGuidePUNSession()
        {
            _voiceClient.Client.Disconnect(DisconnectCause.DisconnectByClientLogic);
        }

        private void OnSpeakerLinked(Speaker speaker)
        {
            // A speaker linked again for a player who already has a voice replaces that voice's
            // speaker instead of adding a duplicate entry.
            if (TryGetRemoteVoice(speaker, out RemoteVoice remoteVoice))
            {
                remoteVoice.SetSpeaker(speaker);
                return;
            }

            // Voices created after a toggle still match the room, because they take the current
            // _disabled value.
            remoteVoice = CreateRemoteVoice(speaker, _disabled);
            AddVoice(remoteVoice);
        }

        private void SetOrGetDisabledStateFromRoom()
        {
            switch (EchoApp.Type)
            {
                case EchoAppType.GUIDE:
                    SetDisabledRoomPropertyForGuide(_disabled);
                    break;

                case EchoAppType.EXPLORE:
                    GetDisabledRoomPropertyForExplore();
                    break;
            }
        }

        private void SetDisabledRoomPropertyForGuide(bool value)
        {
            // The room's whole current property table is modified and sent back, with only the
            // "VoiceChatDisabled" key changed here.
            Hashtable customProperties = _voiceClient.Client.CurrentRoom.CustomProperties;
            customProperties["VoiceChatDisabled"] = value;
            _voiceClient.Client.CurrentRoom.SetCustomProperties(customProperties);
        }

        private void GetDisabledRoomPropertyForExplore()
        {
            _disabled = (bool)_voiceClient.Client.CurrentRoom.CustomProperties["VoiceChatDisabled"];
        }

        private void AddLocalVoice()
        {
            LocalVoice localVoice = CreateLocalVoice(_recorder, _disabled);
            _localVoice = localVoice;
            AddVoice(localVoice);
        }

        private void DisableLocalVoice(bool value)
        {
            _disabled = value;
            // Only remote voices are handled in the loop, because the local voice was already
            // disabled just above.
            _localVoice.Disable(value);
            // The remote voices already heard follow too, as those created later do.
            foreach (Voice voice in _voices)
            {
                if (voice is RemoteVoice)
                {
                    voice.Disable(value);
                }
            }

            Debug.Log($"[Voice] Toggled disability to {value}.");
        }

        private void AddVoice(Voice voice)
        {
            _voices.Add(voice);
            VoiceAdded?.Invoke(voice);
        }

        private void RemoveVoice(int playerId)
        {
            // Walks backwards and stops after the first match. An unknown player id leaves the
            // list untouched and raises nothing.
            for (int i = _voices.Count - 1; i >= 0; i--)
            {
                if (_voices[i].playerId == playerId)
                {
                    Voice voice = _voices[i];
                    _voices.RemoveAt(i);
                    VoiceRemoved?.Invoke(voice);
                    return;
                }
            }
        }

        private bool TryGetRemoteVoice(Speaker speaker, out RemoteVoice remoteVoice)
        {
            remoteVoice = null;

            foreach (Voice voice in _voices)
            {
                // Matches on player id alone, so the first voice with that id is returned.
                if (voice.playerId == speaker.RemoteVoice.PlayerId)
                {
                    remoteVoice = (RemoteVoice)voice;
                    return true;
                }
            }

            return false;
        }

        private void UpdateLocalVoiceMutedState(int[] mutedVoices)
        {
            // The local voice counts as muted when its id is in the array. For example, [2, 4]
            // with local id 4 gives true, and [2] gives false.
            bool value = Array.IndexOf(mutedVoices, _localVoice.playerId) != -1;

            // Returns early when nothing changed, so repeated updates neither re-apply the mute
            // nor log.
            if (value == _localVoice.IsMuted)
            {
                return;
            }

            _localVoice.Mute(value);
            Debug.Log($"[Voice] Toggled mute to {value}.");
        }

        private void SetStatus(VoiceChatStatus newStatus)
        {
            Status = newStatus;
            StatusChanged?.Invoke(newStatus);
        }

        private static EnterRoomParams CreateVoiceRoomParameters()
        {
            // The session id is read from the main PUN room, not from the voice client. Default
            // RoomOptions are used.
            string sessionId = GuidePUNSession.GetRoomProperty<string>("SessionId");
            return new EnterRoomParams
            {
                RoomName = sessionId,
                RoomOptions = new RoomOptions()
            };
        }

        private static LocalVoice CreateLocalVoice(Recorder recorder, bool disabled)
        {
            // The id is taken from the PUN local player, the same numbering that remote speakers
            // and the "MutedVoices" array are compared against.
            int playerId = Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber;
            // The label reads "Guide (me)" or "Explorer (me)" depending on the application type.
            string prefix = EchoGuide.IsGuideApplication ? "Guide" : "Explorer";
            var voice = new LocalVoice(recorder)
            {
                name = $"{prefix} (me)",
                isGuide = EchoGuide.IsGuideApplication,
                playerId = playerId
            };

            voice.Disable(disabled);
            return voice;
        }

        private static RemoteVoice CreateRemoteVoice(Speaker speaker, bool disabled)
        {
            int playerId = speaker.RemoteVoice.PlayerId;
            RemoteVoice voice;
            if (playerId == GUIDE_PLAYER_ID)
            {
                voice = new RemoteVoice(speaker)
                {
                    name = "Guide",
                    isGuide = true,
                    playerId = playerId
                };
            }
            else
            {
                voice = new RemoteVoice(speaker)
                {
                    name = $"Explorer ({playerId - 1})",
                    isGuide = false,
                    playerId = playerId
                };
            }
            voice.Disable(disabled);
            return voice;
        }
    }
}
