using Echo.Scenario;
using Echo.Shared;
using Echo.Shared.Api;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace Echo.Networking
{
    public static class GuidePUNSession
    {
        public const string SESSION_ID_PROPERTY = "SessionId";
        public const string SCENARIO_STARTED_PROPERTY = "ScenarioIsStarted";
        public const string VOICE_CHAT_READY_PROPERTY = "VoiceChatReady";
        public const string ORGANISATION_COLOR_PROPERTY = "OrganisationColor";
        public const string ADDRESSABLE_CONTENT_INFO_PROPERTY = "AddressableContentInfo";
        public const string USES_ORGANIZATION_LOBBY_PROPERTY = "UsesOrganizationLobby";
        public const string SCENARIO_PLAY_MODE_PROPERTY = "ScenarioPlayMode";
        public const string ROOM_NAME_PREFIX = "EchoRoom";
        public const string FILE_CONTENT_INFO_PROPERTY = "FileContentInfo";
        public const string APP_VERSION_PROPERTY = "AppVersion";
        public const string LANGUAGE_PROPERTY = "Language";
        public const string SCENARIO_POINTER_POSITION_PROPERTY = "ScenarioPointerPosition";
        
        /// <summary>
        /// Returns default when not in a room or when the key is absent. A stored value of another
        /// type makes the cast throw.
        /// </summary>
        public static T GetRoomProperty<T>(string name)
        {
            Room currentRoom = PhotonNetwork.CurrentRoom;
            if (currentRoom == null)
            {
                return default;
            }
			
            if (currentRoom.CustomProperties.TryGetValue(name, out object value) == false)
            {
                return default;
            }
			
            return (T)value;
        }

        /// <summary>
        /// This has no default fallback. The stored value is cast directly to T.
        /// </summary>
        public static T GetProperty<T>(this RoomInfo room, string name)
        {
            return (T)room.CustomProperties[name];
        }
        
        public static void SetRoomProperty(string key, object value)
        {
            // Calls made outside a room are dropped without notice.
            if (!PhotonNetwork.InRoom) return;

            // The whole property table is passed to SetCustomProperties, so every current key is
            // sent along with the changed one.
            Hashtable props = PhotonNetwork.CurrentRoom.CustomProperties;
            props[key] = value;
            PhotonNetwork.CurrentRoom.SetCustomProperties(props);
        }

        /// <summary>
        /// Reads from the master client, which these helpers treat as the guide.
        /// </summary>
        public static bool TryGetGuideProperty<T>(string key, out T value)
        {
            value = default;
            
            if (PhotonNetwork.MasterClient.CustomProperties.TryGetValue(key, out object valueObject) == false)
            {
                return false;
            }

            value = (T)valueObject;
            return true;
        }
        
        public static void SetGuideProperty(string key, object value)
        {
            Player guide = PhotonNetwork.MasterClient;
            ExitGames.Client.Photon.Hashtable props = guide.CustomProperties;
            props[key] = value;
            guide.SetCustomProperties(props);
        }
    }
}
