// Stand-in for Photon.Realtime.LoadBalancingClient: talks to the relay (PHOTON_SERVER over TCP, else in-process) and raises the callbacks on the engine's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon.Realtime
{
    public class LoadBalancingClient
    {
        private static readonly List<LoadBalancingClient> _clients = new List<LoadBalancingClient>();
        private static PhotonRelayCore _inProcessRelay;
        private readonly List<object> _callbackTargets = new List<object>();
        private RelayLink _link;
        private bool _wasConnected;

        /// <summary>Stand-in only: the PUN layer's handlers, called before the callback targets.</summary>
        internal Action<Player> playerLeftHook;
        internal Action leftRoomHook;

        static LoadBalancingClient()
        {
            Engine.Resetting += () =>
            {
                foreach (LoadBalancingClient client in _clients.ToList())
                {
                    client.CloseLink();
                }

                _clients.Clear();
                _inProcessRelay = null;
            };
        }

        public LoadBalancingClient()
        {
            LocalPlayer = new Player(this, -1, true);
        }

        public event Action<EventData> EventReceived;

        /// <summary>Stand-in only: the relay's application name; PUN and Voice rooms are kept apart, as their app ids do.</summary>
        internal string AppName { get; set; } = "pun";

        public ClientState State { get; private set; } = ClientState.PeerCreated;
        public Player LocalPlayer { get; }
        public Room CurrentRoom { get; private set; }
        public bool IsConnected => _link != null && State != ClientState.ConnectingToMasterServer && State != ClientState.Disconnecting;
        public bool IsConnectedAndReady => State == ClientState.ConnectedToMasterServer || State == ClientState.JoinedLobby || State == ClientState.Joined;
        public bool InRoom => State == ClientState.Joined && CurrentRoom != null;
        public bool InLobby => State == ClientState.JoinedLobby;

        public void AddCallbackTarget(object target)
        {
            if (!_callbackTargets.Contains(target))
            {
                _callbackTargets.Add(target);
            }
        }

        public void RemoveCallbackTarget(object target) => _callbackTargets.Remove(target);

        /// <summary>Connects to the relay: PHOTON_SERVER (host:port) if set, else the relay in this process.</summary>
        public bool ConnectToMasterServer()
        {
            if (State != ClientState.PeerCreated && State != ClientState.Disconnected)
            {
                Debug.LogWarning($"ConnectToMasterServer() failed. Can only connect while in state 'Disconnected'. Current state: {State}");
                return false;
            }

            if (!_clients.Contains(this))
            {
                _clients.Add(this);
            }

            _wasConnected = false;
            State = ClientState.ConnectingToMasterServer;
            string server = Environment.GetEnvironmentVariable("PHOTON_SERVER");
            _link = string.IsNullOrEmpty(server) ? new InProcessLink(this, _inProcessRelay ??= new PhotonRelayCore()) : new TcpLink(this, server);
            _link.Send(new Hashtable { { "op", "connect" }, { "app", AppName } });
            return true;
        }

        public void Disconnect(DisconnectCause cause = DisconnectCause.DisconnectByClientLogic)
        {
            if (_link == null || State == ClientState.Disconnecting)
            {
                return;
            }

            CloseLink();
            State = ClientState.Disconnecting;
            Engine.Post(() => OnDisconnected(cause));
        }

        /// <summary>
        /// The lobby argument is ignored, so every client shares one lobby; Photon joins the named
        /// or typed lobby it is given.
        /// </summary>
        public bool OpJoinLobby(TypedLobby lobby)
        {
            if (State != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError($"JoinLobby() failed. Client is not on the master server or already in a lobby. State: {State}");
                return false;
            }

            State = ClientState.JoiningLobby;
            return Send(new Hashtable { { "op", "joinLobby" } });
        }

        public bool OpCreateRoom(EnterRoomParams enterRoomParams) => EnterRoom("create", enterRoomParams);

        public bool OpJoinRoom(EnterRoomParams enterRoomParams) => EnterRoom("join", enterRoomParams);

        /// <summary>
        /// becomeInactive and sendAuthCookie are ignored, so the actor always leaves for good;
        /// Photon keeps it in the room as inactive when becomeInactive is true.
        /// </summary>
        public bool OpLeaveRoom(bool becomeInactive, bool sendAuthCookie = false)
        {
            if (!InRoom)
            {
                Debug.LogWarning("OpLeaveRoom() failed. Client is not in a room.");
                return false;
            }

            State = ClientState.Leaving;
            return Send(new Hashtable { { "op", "leave" } });
        }

        /// <summary>
        /// sendOptions is ignored and every event goes reliably, while Photon sends unreliably
        /// unless the options ask for reliability.
        /// </summary>
        public bool OpRaiseEvent(byte eventCode, object customEventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            raiseEventOptions ??= RaiseEventOptions.Default;
            return RaiseEvent(eventCode, customEventContent, raiseEventOptions.Receivers, raiseEventOptions.TargetActors, raiseEventOptions.CachingOption, null);
        }

        /// <summary>Stand-in only: an event whose cache entry has a key (a new entry with the key replaces the old one).</summary>
        internal bool RaiseEvent(byte code, object content, ReceiverGroup receivers, int[] targets, EventCaching caching, string key)
        {
            if (!InRoom)
            {
                Debug.LogWarning($"OpRaiseEvent({code}) failed. Client is not in a room.");
                return false;
            }

            return Send(new Hashtable
            {
                { "op", "event" }, { "code", code }, { "data", content }, { "receivers", (byte)receivers }, { "targets", targets },
                { "cache", (byte)caching }, { "key", key }
            });
        }

        internal bool SendRoomOperation(string op, Hashtable message)
        {
            if (!InRoom)
            {
                return false;
            }

            message["op"] = op;
            return Send(message);
        }

        private bool EnterRoom(string op, EnterRoomParams enterRoomParams)
        {
            if (State != ClientState.ConnectedToMasterServer && State != ClientState.JoinedLobby)
            {
                Debug.LogError($"{(op == "create" ? "CreateRoom" : "JoinRoom")}() failed. Client is not on the master server or not yet ready. State: {State}");
                return false;
            }

            RoomOptions options = enterRoomParams.RoomOptions ?? new RoomOptions();
            // The state goes straight to Joining, while Photon first passes through its
            // game-server connection states.
            State = ClientState.Joining;
            return Send(new Hashtable
            {
                { "op", op }, { "room", enterRoomParams.RoomName }, { "maxPlayers", (int)options.MaxPlayers }, { "open", options.IsOpen },
                { "visible", options.IsVisible }, { "props", options.CustomRoomProperties }, { "lobbyProps", options.CustomRoomPropertiesForLobby },
                { "nick", LocalPlayer.NickName }, { "playerProps", LocalPlayer.CustomProperties }
            });
        }

        private bool Send(Hashtable message)
        {
            if (_link == null)
            {
                return false;
            }

            _link.Send(message);
            return true;
        }

        private void CloseLink()
        {
            RelayLink link = _link;
            _link = null;
            link?.Close();
        }

        private void ForEachTarget<T>(Action<T> call)
        {
            foreach (T target in _callbackTargets.OfType<T>().ToList())
            {
                try
                {
                    call(target);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        private void OnLinkClosed(RelayLink link)
        {
            if (link != _link)
            {
                return;
            }

            _link = null;
            OnDisconnected(_wasConnected ? DisconnectCause.DisconnectByServerLogic : DisconnectCause.ExceptionOnConnect);
        }

        private void OnDisconnected(DisconnectCause cause)
        {
            State = ClientState.Disconnected;
            if (CurrentRoom != null)
            {
                LeftRoom();
            }

            ForEachTarget<IConnectionCallbacks>(t => t.OnDisconnected(cause));
        }

        private void LeftRoom()
        {
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
            leftRoomHook?.Invoke();
            ForEachTarget<IMatchmakingCallbacks>(t => t.OnLeftRoom());
        }

        private Player ReadPlayer(Hashtable info)
        {
            var actor = (int)info["actor"];
            Player player = actor == LocalPlayer.ActorNumber ? LocalPlayer : new Player(this, actor, false);
            player.NickName = (string)info["nick"];
            player.CustomProperties = (Hashtable)info["props"];
            return player;
        }

        private void OnMessage(RelayLink link, Hashtable message)
        {
            if (link != _link)
            {
                return;
            }

            switch ((string)message["op"])
            {
                case "connected":
                    _wasConnected = true;
                    State = ClientState.ConnectedToMasterServer;
                    // Both callbacks come from the one "connected" message, while Photon raises
                    // OnConnectedToMaster only after it has authenticated on the master server.
                    ForEachTarget<IConnectionCallbacks>(t => t.OnConnected());
                    ForEachTarget<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                    break;
                case "joinedLobby":
                    State = ClientState.JoinedLobby;
                    ForEachTarget<ILobbyCallbacks>(t => t.OnJoinedLobby());
                    break;
                case "roomList":
                    var rooms = new List<RoomInfo>();
                    foreach (Hashtable info in ((object[])message["rooms"]).Cast<Hashtable>())
                    {
                        rooms.Add(new RoomInfo((string)info["name"], (Hashtable)info["props"])
                        {
                            PlayerCount = (int)info["players"], MaxPlayers = (byte)(int)info["maxPlayers"], IsOpen = (bool)info["open"],
                            RemovedFromList = (bool)info["removed"]
                        });
                    }

                    ForEachTarget<ILobbyCallbacks>(t => t.OnRoomListUpdate(rooms));
                    break;
                case "joined":
                    OnJoined(message);
                    break;
                case "createFailed":
                    State = ClientState.ConnectedToMasterServer;
                    ForEachTarget<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed((short)message["code"], (string)message["msg"]));
                    break;
                case "joinFailed":
                    State = ClientState.ConnectedToMasterServer;
                    ForEachTarget<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed((short)message["code"], (string)message["msg"]));
                    break;
                case "left":
                    State = ClientState.ConnectedToMasterServer;
                    LeftRoom();
                    ForEachTarget<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                    break;
                default:
                    if (CurrentRoom != null)
                    {
                        OnRoomMessage(message);
                    }

                    break;
            }
        }

        private void OnJoined(Hashtable message)
        {
            var room = new Room(this, (string)message["room"], (Hashtable)message["props"])
            {
                MaxPlayers = (byte)(int)message["maxPlayers"],
                IsOpen = (bool)message["open"],
                IsVisible = (bool)message["visible"],
                MasterClientId = (int)message["master"],
                PropertiesListedInLobby = (string[])message["lobbyProps"]
            };
            LocalPlayer.ActorNumber = (int)message["actor"];
            foreach (Hashtable info in ((object[])message["players"]).Cast<Hashtable>())
            {
                Player player = ReadPlayer(info);
                room.Players[player.ActorNumber] = player;
            }

            CurrentRoom = room;
            State = ClientState.Joined;
            if ((bool)message["created"])
            {
                ForEachTarget<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
            }

            ForEachTarget<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        private void OnRoomMessage(Hashtable message)
        {
            Room room = CurrentRoom;
            switch ((string)message["op"])
            {
                case "playerJoined":
                    Player newPlayer = ReadPlayer((Hashtable)message["player"]);
                    room.Players[newPlayer.ActorNumber] = newPlayer;
                    ForEachTarget<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(newPlayer));
                    break;
                case "playerLeft":
                    Player leaving = room.GetPlayer((int)message["actor"]);
                    room.Players.Remove((int)message["actor"]);
                    if ((int)message["master"] != 0)
                    {
                        room.MasterClientId = (int)message["master"];
                        ForEachTarget<IInRoomCallbacks>(t => t.OnMasterClientSwitched(room.GetPlayer(room.MasterClientId)));
                    }

                    if (leaving != null)
                    {
                        playerLeftHook?.Invoke(leaving);
                        ForEachTarget<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(leaving));
                    }

                    break;
                case "roomProps":
                    var changed = (Hashtable)message["props"];
                    Player.Merge(room.CustomProperties, changed);
                    ForEachTarget<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed));
                    break;
                case "playerProps":
                    Player target = room.GetPlayer((int)message["actor"]);
                    var props = (Hashtable)message["props"];
                    if (target != null)
                    {
                        Player.Merge(target.CustomProperties, props);
                        ForEachTarget<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(target, props));
                    }

                    break;
                case "event":
                    var eventData = new EventData { Code = (byte)message["code"], Sender = (int)message["sender"], CustomData = message["data"] };
                    if (EventReceived != null)
                    {
                        foreach (Action<EventData> handler in EventReceived.GetInvocationList().Cast<Action<EventData>>())
                        {
                            try
                            {
                                handler(eventData);
                            }
                            catch (Exception exception)
                            {
                                Debug.LogException(exception);
                            }
                        }
                    }

                    ForEachTarget<IOnEventCallback>(t => t.OnEvent(eventData));
                    break;
            }
        }

        private abstract class RelayLink
        {
            protected readonly LoadBalancingClient client;

            protected RelayLink(LoadBalancingClient client)
            {
                this.client = client;
            }

            public abstract void Send(Hashtable message);

            public abstract void Close();

            /// <summary>Hands a message (or the end of the link) to the engine's thread.</summary>
            protected void Deliver(Hashtable message)
            {
                Engine.Post(() =>
                {
                    if (message == null)
                    {
                        client.OnLinkClosed(this);
                    }
                    else
                    {
                        client.OnMessage(this, message);
                    }
                });
            }
        }

        private sealed class InProcessLink : RelayLink
        {
            private readonly PhotonRelayCore _relay;
            private readonly PhotonRelayCore.Peer _peer;
            private bool _closed;

            public InProcessLink(LoadBalancingClient client, PhotonRelayCore relay) : base(client)
            {
                _relay = relay;
                _peer = new PhotonRelayCore.Peer(m =>
                {
                    if (!_closed)
                    {
                        Deliver(PhotonWire.Copy(m));
                    }
                });
                relay.Add(_peer);
            }

            public override void Send(Hashtable message)
            {
                if (!_closed)
                {
                    _relay.Handle(_peer, PhotonWire.Copy(message));
                }
            }

            public override void Close()
            {
                _closed = true;
                _relay.Remove(_peer);
            }
        }

        private sealed class TcpLink : RelayLink
        {
            private readonly TcpClient _tcp = new TcpClient();
            private readonly List<byte[]> _pending = new List<byte[]>();
            private NetworkStream _stream;
            private volatile bool _closed;

            public TcpLink(LoadBalancingClient client, string server) : base(client)
            {
                string[] parts = server.Split(':');
                string host = parts[0];
                int port = parts.Length > 1 ? int.Parse(parts[1]) : 8471;
                new Thread(() => Run(host, port)) { IsBackground = true, Name = "Photon relay link" }.Start();
            }

            private void Run(string host, int port)
            {
                try
                {
                    _tcp.NoDelay = true;
                    _tcp.Connect(host, port);
                    lock (_pending)
                    {
                        _stream = _tcp.GetStream();
                        foreach (byte[] frame in _pending)
                        {
                            _stream.Write(frame, 0, frame.Length);
                        }

                        _pending.Clear();
                    }

                    Hashtable message;
                    while (!_closed && (message = PhotonWire.ReadFrame(_stream)) != null)
                    {
                        Deliver(message);
                    }
                }
                catch (Exception)
                {
                }

                if (!_closed)
                {
                    Deliver(null);
                }
            }

            public override void Send(Hashtable message)
            {
                byte[] frame = PhotonWire.Frame(message);
                lock (_pending)
                {
                    if (_stream == null)
                    {
                        _pending.Add(frame);
                        return;
                    }

                    try
                    {
                        _stream.Write(frame, 0, frame.Length);
                    }
                    catch (Exception)
                    {
                        // The reader sees the broken connection and reports it.
                    }
                }
            }

            public override void Close()
            {
                _closed = true;
                _tcp.Close();
            }
        }
    }
}
