// Stand-in for Photon Realtime's room, player, option and callback types (Photon.Realtime).
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoiningLobby,
        JoinedLobby,
        Joining,
        Joined,
        Leaving,
        Disconnecting,
        Disconnected
    }

    public enum DisconnectCause
    {
        None,
        ExceptionOnConnect,
        Exception,
        DisconnectByServerLogic,
        DisconnectByClientLogic
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    public enum EventCaching : byte
    {
        DoNotCache = 0,
        AddToRoomCache = 4,
        AddToRoomCacheGlobal = 5,
        RemoveFromRoomCache = 6
    }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();

        public EventCaching CachingOption;
        public int[] TargetActors;
        public ReceiverGroup Receivers;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class TypedLobbyInfo : TypedLobby
    {
    }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class EnterRoomParams
    {
        public string RoomName;
        public RoomOptions RoomOptions;
        public TypedLobby Lobby;
    }

    public class RegionHandler
    {
    }

    public class FriendInfo
    {
    }

    public class Player
    {
        internal readonly LoadBalancingClient client;
        private string _nickName = "";

        internal Player(LoadBalancingClient client, int actorNumber, bool isLocal)
        {
            this.client = client;
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public Hashtable CustomProperties { get; set; } = new Hashtable();
        public bool IsMasterClient => client.CurrentRoom != null && client.CurrentRoom.MasterClientId == ActorNumber;

        /// <summary>
        /// Setting this only changes the local field. In Photon Realtime, setting the local
        /// player's nickname also sends it to the room.
        /// </summary>
        public string NickName
        {
            get => _nickName;
            set => _nickName = value ?? "";
        }

        /// <summary>In a room the change goes to the server and comes back to everyone; outside it only changes locally.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0)
            {
                return false;
            }

            if (IsLocal && !client.InRoom)
            {
                Merge(CustomProperties, propertiesToSet);
                return true;
            }

            return client.SendRoomOperation("setPlayerProps", new Hashtable { { "actor", ActorNumber }, { "props", propertiesToSet } });
        }

        internal static void Merge(Hashtable target, Hashtable changes)
        {
            foreach (KeyValuePair<object, object> pair in changes.ToList())
            {
                if (pair.Value == null)
                {
                    target.Remove(pair.Key);
                }
                else
                {
                    target[pair.Key] = pair.Value;
                }
            }
        }

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    public class RoomInfo
    {
        public bool RemovedFromList;
        private int _playerCount;

        internal RoomInfo(string name, Hashtable properties)
        {
            Name = name;
            CustomProperties = properties ?? new Hashtable();
        }

        public string Name { get; }
        public Hashtable CustomProperties { get; }
        public byte MaxPlayers { get; internal set; }
        public bool IsOpen { get; internal set; } = true;
        public bool IsVisible { get; internal set; } = true;

        public virtual int PlayerCount
        {
            get => _playerCount;
            internal set => _playerCount = value;
        }

        public override string ToString() => $"Room: '{Name}' {(IsVisible ? "visible" : "hidden")},{(IsOpen ? "open" : "closed")} {PlayerCount}/{MaxPlayers} players.";
    }

    public class Room : RoomInfo
    {
        private readonly LoadBalancingClient _client;

        internal Room(LoadBalancingClient client, string name, Hashtable properties) : base(name, properties)
        {
            _client = client;
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }
        public string[] PropertiesListedInLobby { get; internal set; } = new string[0];
        public override int PlayerCount => Players.Count;

        public Player GetPlayer(int id) => Players.TryGetValue(id, out Player player) ? player : null;

        /// <summary>The change goes to the server, which sends it back to everyone in the room (this client too).</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0)
            {
                return false;
            }

            return _client.SendRoomOperation("setRoomProps", new Hashtable { { "props", propertiesToSet } });
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
        void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }
}
