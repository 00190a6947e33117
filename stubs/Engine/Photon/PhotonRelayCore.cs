// Stand-in for the Photon server's logic (not an API of Photon's): lobbies, rooms, actors, properties, events and the event cache.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    /// <summary>
    /// One relay serves the clients of one process (in-process) or of the relay program (over TCP). Each
    /// client is a Peer; messages are Hashtables with an "op" (see LoadBalancingClient). Thread-safe.
    /// </summary>
    public sealed class PhotonRelayCore
    {
        public sealed class Peer
        {
            internal readonly Action<Hashtable> send;
            internal string app;
            internal bool inLobby;
            internal RelayRoom room;
            internal int actor;
            internal string nick = "";
            internal Hashtable props = new Hashtable();

            public Peer(Action<Hashtable> send)
            {
                this.send = send;
            }
        }

        internal sealed class RelayRoom
        {
            public string app;
            public string name;
            public int maxPlayers;
            public bool open;
            public bool visible;
            public Hashtable props;
            public string[] lobbyProps;
            public int nextActor = 1;
            public int master;
            public readonly List<Peer> actors = new List<Peer>();
            public readonly List<CachedEvent> cache = new List<CachedEvent>();
        }

        internal sealed class CachedEvent
        {
            public int sender;
            public byte code;
            public object data;
            public string key;
            public bool global;
        }

        private readonly object _lock = new object();
        private readonly List<Peer> _peers = new List<Peer>();
        private readonly Dictionary<(string, string), RelayRoom> _rooms = new Dictionary<(string, string), RelayRoom>();

        public void Add(Peer peer)
        {
            lock (_lock)
            {
                _peers.Add(peer);
            }
        }

        /// <summary>The connection ended: the peer leaves its room.</summary>
        public void Remove(Peer peer)
        {
            lock (_lock)
            {
                Leave(peer);
                _peers.Remove(peer);
            }
        }

        public void Handle(Peer peer, Hashtable message)
        {
            lock (_lock)
            {
                switch ((string)message["op"])
                {
                    case "connect":
                        peer.app = (string)message["app"] ?? "";
                        peer.send(Message("connected"));
                        break;
                    case "joinLobby":
                        peer.inLobby = true;
                        peer.send(Message("joinedLobby"));
                        peer.send(Message("roomList", "rooms", _rooms.Values.Where(r => r.app == peer.app && r.visible).Select(r => (object)Info(r, false)).ToArray()));
                        break;
                    case "create":
                        Create(peer, message);
                        break;
                    case "join":
                        Join(peer, message);
                        break;
                    case "leave":
                        Leave(peer);
                        peer.send(Message("left"));
                        break;
                    case "setRoomProps":
                        SetRoomProperties(peer, (Hashtable)message["props"]);
                        break;
                    case "setPlayerProps":
                        Peer target = peer.room?.actors.FirstOrDefault(a => a.actor == (int)message["actor"]);
                        if (target != null)
                        {
                            Player.Merge(target.props, (Hashtable)message["props"]);
                            SendToRoom(peer.room, Message("playerProps", "actor", target.actor, "props", message["props"]));
                        }

                        break;
                    case "event":
                        RaiseEvent(peer, message);
                        break;
                }
            }
        }

        private static Hashtable Message(string op, params object[] fields)
        {
            var message = new Hashtable { { "op", op } };
            for (int i = 0; i < fields.Length; i += 2)
            {
                message[fields[i]] = fields[i + 1];
            }

            return message;
        }

        private void Create(Peer peer, Hashtable message)
        {
            string name = (string)message["room"];
            if (string.IsNullOrEmpty(name))
            {
                name = Guid.NewGuid().ToString();
            }

            if (peer.room != null || _rooms.ContainsKey((peer.app, name)))
            {
                peer.send(Message("createFailed", "code", (short)32766, "msg", "A game with the specified id already exist."));
                return;
            }

            var room = new RelayRoom
            {
                app = peer.app,
                name = name,
                maxPlayers = (int)message["maxPlayers"],
                open = (bool)message["open"],
                visible = (bool)message["visible"],
                props = (Hashtable)message["props"] ?? new Hashtable(),
                lobbyProps = (string[])message["lobbyProps"] ?? new string[0]
            };
            _rooms[(peer.app, name)] = room;
            Enter(peer, room, message, true);
        }

        private void Join(Peer peer, Hashtable message)
        {
            string name = (string)message["room"] ?? "";
            if (!_rooms.TryGetValue((peer.app, name), out RelayRoom room) || peer.room != null)
            {
                peer.send(Message("joinFailed", "code", (short)32758, "msg", "Game does not exist"));
            }
            else if (!room.open)
            {
                peer.send(Message("joinFailed", "code", (short)32764, "msg", "Game closed"));
            }
            else if (room.maxPlayers > 0 && room.actors.Count >= room.maxPlayers)
            {
                peer.send(Message("joinFailed", "code", (short)32765, "msg", "Game full"));
            }
            else
            {
                Enter(peer, room, message, false);
            }
        }

        private void Enter(Peer peer, RelayRoom room, Hashtable message, bool created)
        {
            peer.inLobby = false;
            peer.room = room;
            peer.actor = room.nextActor++;
            peer.nick = (string)message["nick"] ?? "";
            peer.props = (Hashtable)message["playerProps"] ?? new Hashtable();
            if (room.actors.Count == 0)
            {
                room.master = peer.actor;
            }

            room.actors.Add(peer);
            peer.send(Message("joined", "created", created, "room", room.name, "maxPlayers", room.maxPlayers, "open", room.open,
                "visible", room.visible, "props", room.props, "lobbyProps", room.lobbyProps, "actor", peer.actor, "master", room.master,
                "players", room.actors.Select(a => (object)ActorInfo(a)).ToArray()));
            foreach (Peer other in room.actors.Where(a => a != peer))
            {
                other.send(Message("playerJoined", "player", ActorInfo(peer)));
            }

            foreach (CachedEvent cached in room.cache)
            {
                peer.send(Message("event", "code", cached.code, "data", cached.data, "sender", cached.sender));
            }

            UpdateLobby(room, false);
        }

        private static Hashtable ActorInfo(Peer peer) => new Hashtable { { "actor", peer.actor }, { "nick", peer.nick }, { "props", peer.props } };

        private void Leave(Peer peer)
        {
            RelayRoom room = peer.room;
            if (room == null)
            {
                return;
            }

            room.actors.Remove(peer);
            // The leaver's cached events go whatever the room's CleanupCacheOnLeave says; the
            // Photon server keeps them when it is false.
            room.cache.RemoveAll(e => !e.global && e.sender == peer.actor);
            peer.room = null;
            if (room.actors.Count == 0)
            {
                _rooms.Remove((room.app, room.name));
                UpdateLobby(room, true);
                return;
            }

            int newMaster = 0;
            if (room.master == peer.actor)
            {
                room.master = newMaster = room.actors.Min(a => a.actor);
            }

            SendToRoom(room, Message("playerLeft", "actor", peer.actor, "master", newMaster));
            UpdateLobby(room, false);
        }

        private void SetRoomProperties(Peer peer, Hashtable changes)
        {
            RelayRoom room = peer.room;
            if (room == null)
            {
                return;
            }

            Player.Merge(room.props, changes);
            SendToRoom(room, Message("roomProps", "props", changes));
            if (changes.Keys.Any(k => room.lobbyProps.Contains(k)))
            {
                UpdateLobby(room, false);
            }
        }

        private void RaiseEvent(Peer peer, Hashtable message)
        {
            RelayRoom room = peer.room;
            if (room == null)
            {
                return;
            }

            byte code = (byte)message["code"];
            var caching = (EventCaching)(byte)message["cache"];
            string key = (string)message["key"];
            if (caching == EventCaching.RemoveFromRoomCache || key != null && caching != EventCaching.DoNotCache)
            {
                room.cache.RemoveAll(e => key != null ? e.key == key : e.sender == peer.actor && (code == 0 || e.code == code));
            }

            if (caching == EventCaching.RemoveFromRoomCache)
            {
                return;
            }

            if (caching == EventCaching.AddToRoomCache || caching == EventCaching.AddToRoomCacheGlobal)
            {
                room.cache.Add(new CachedEvent
                {
                    sender = peer.actor, code = code, data = message["data"], key = key, global = caching == EventCaching.AddToRoomCacheGlobal
                });
            }

            Hashtable delivered = Message("event", "code", code, "data", message["data"], "sender", peer.actor);
            var targets = (int[])message["targets"];
            var receivers = (ReceiverGroup)(byte)message["receivers"];
            // No interest-group filter is applied, unlike the Photon server, which delivers only
            // to actors subscribed to the event's group.
            foreach (Peer actor in room.actors.ToList())
            {
                bool receives = targets != null
                    ? targets.Contains(actor.actor)
                    : receivers == ReceiverGroup.All || receivers == ReceiverGroup.Others && actor != peer || receivers == ReceiverGroup.MasterClient && actor.actor == room.master;
                if (receives)
                {
                    actor.send(delivered);
                }
            }
        }

        private void SendToRoom(RelayRoom room, Hashtable message)
        {
            foreach (Peer actor in room.actors.ToList())
            {
                actor.send(message);
            }
        }

        private static Hashtable Info(RelayRoom room, bool removed)
        {
            var listed = new Hashtable();
            foreach (string key in room.lobbyProps.Where(k => room.props.ContainsKey(k)))
            {
                listed[key] = room.props[key];
            }

            return new Hashtable
            {
                { "name", room.name }, { "players", room.actors.Count }, { "maxPlayers", room.maxPlayers }, { "open", room.open },
                { "props", listed }, { "removed", removed }
            };
        }

        private void UpdateLobby(RelayRoom room, bool removed)
        {
            if (!room.visible)
            {
                return;
            }

            Hashtable list = Message("roomList", "rooms", new object[] { Info(room, removed) });
            foreach (Peer peer in _peers.Where(p => p.inLobby && p.app == room.app).ToList())
            {
                peer.send(list);
            }
        }
    }
}
