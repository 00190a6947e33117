// Stand-in for Photon.Pun.PhotonNetwork (PUN 2): connection and rooms through LoadBalancingClient, network instantiation, destruction and RPCs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>Stand-in only: the prefabs PhotonNetwork.Instantiate finds by name (as PUN's default pool finds them in Resources); cleared by Engine.Reset.</summary>
    public static class PunPrefabRegistry
    {
        private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        static PunPrefabRegistry()
        {
            Engine.Resetting += _prefabs.Clear;
        }

        public static void Register(string name, GameObject prefab) => _prefabs[name] = prefab;

        public static GameObject Get(string name) => _prefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;
    }

    public static class PhotonNetwork
    {
        public const int MAX_VIEW_IDS = 1000;
        private const byte RpcEvent = 200;
        private const byte InstantiationEvent = 202;
        private const byte DestroyEvent = 204;
        private static readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();
        private static readonly Dictionary<int, GameObject> _instantiated = new Dictionary<int, GameObject>();
        private static LoadBalancingClient _client;

        static PhotonNetwork()
        {
            Engine.Resetting += () =>
            {
                _views.Clear();
                _instantiated.Clear();
                CreateClient();
            };
            CreateClient();
        }

        public static LoadBalancingClient NetworkingClient => _client;
        public static Player LocalPlayer => _client.LocalPlayer;
        public static Room CurrentRoom => _client.CurrentRoom;
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
        private static bool IsMasterClient => InRoom && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;
        public static bool InRoom => _client.InRoom;
        public static bool InLobby => _client.InLobby;
        public static bool IsConnected => _client.IsConnected;
        public static bool IsConnectedAndReady => _client.IsConnectedAndReady;

        private static void CreateClient()
        {
            _client = new LoadBalancingClient { playerLeftHook = OnPlayerLeft, leftRoomHook = OnLeftRoom };
            _client.EventReceived += OnEvent;
        }

        /// <summary>
        /// No server settings are read, unlike PUN, which takes the AppId and server from
        /// PhotonServerSettings.
        /// </summary>
        public static bool ConnectUsingSettings() => _client.ConnectToMasterServer();

        /// <summary>Any address goes to the relay (see LoadBalancingClient.ConnectToMasterServer).</summary>
        public static bool ConnectToMaster(string masterServerAddress, int port, string appID) => _client.ConnectToMasterServer();

        public static void Disconnect() => _client.Disconnect();

        public static bool JoinLobby() => _client.OpJoinLobby(TypedLobby.Default);

        /// <summary>
        /// expectedUsers is ignored, so no slots are reserved; PUN sends them with the create
        /// request.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            return _client.OpCreateRoom(new EnterRoomParams { RoomName = roomName, RoomOptions = roomOptions, Lobby = typedLobby });
        }

        /// <summary>
        /// expectedUsers is ignored here as well, unlike PUN.
        /// </summary>
        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            return _client.OpJoinRoom(new EnterRoomParams { RoomName = roomName });
        }

        public static bool LeaveRoom(bool becomeInactive = true) => _client.OpLeaveRoom(becomeInactive);

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            return _client.OpRaiseEvent(eventCode, eventContent, raiseEventOptions, sendOptions);
        }

        public static void AddCallbackTarget(object target) => _client.AddCallbackTarget(target);

        public static void RemoveCallbackTarget(object target) => _client.RemoveCallbackTarget(target);

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            return NetworkInstantiate(prefabName, position, rotation, group, data, false);
        }

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (InRoom && !IsMasterClient)
            {
                Debug.LogError($"Failed to InstantiateRoomObject prefab: {prefabName}. Client is not the MasterClient in this room.");
                return null;
            }

            return NetworkInstantiate(prefabName, position, rotation, group, data, true);
        }

        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null)
            {
                Debug.LogError("Failed to 'network-remove' GameObject because it's null.");
                return;
            }

            PhotonView view = targetGo.GetComponentsInChildren<PhotonView>(true).FirstOrDefault();
            if (view == null)
            {
                Debug.LogError($"Failed to 'network-remove' GameObject because has no PhotonView components: {targetGo}");
                return;
            }

            if (InRoom)
            {
                if (!view.IsMine)
                {
                    Debug.LogError($"Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: {view}");
                    return;
                }

                _client.RaiseEvent(0, null, ReceiverGroup.Others, null, EventCaching.RemoveFromRoomCache, "instantiation " + view.instantiationId);
                _client.RaiseEvent(DestroyEvent, new Hashtable { { "v", view.ViewID } }, ReceiverGroup.Others, null, EventCaching.DoNotCache, null);
            }

            DestroyLocally(_instantiated.TryGetValue(view.instantiationId, out GameObject root) ? root : targetGo);
        }

        internal static PhotonView FindView(int viewId) => _views.TryGetValue(viewId, out PhotonView view) && view != null ? view : null;

        internal static void RegisterView(PhotonView view)
        {
            if (_views.TryGetValue(view.ViewID, out PhotonView other) && other != null && other != view)
            {
                Debug.LogError($"PhotonView ID duplicate found: {view.ViewID}. New: {view} old: {other}. Maybe one wasn't destroyed on scene load?!");
            }

            _views[view.ViewID] = view;
        }

        internal static void UnregisterView(PhotonView view, int viewId)
        {
            if (_views.TryGetValue(viewId, out PhotonView registered) && ReferenceEquals(registered, view))
            {
                _views.Remove(viewId);
            }
        }

        internal static void Rpc(PhotonView view, string methodName, RpcTarget target, object[] parameters)
        {
            parameters ??= new object[0];
            bool toAll = target == RpcTarget.All || target == RpcTarget.AllBuffered || target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer;
            if (!InRoom)
            {
                Debug.LogWarning($"RPCs can only be sent in rooms. Call of \"{methodName}\" gets executed locally only, if at all.");
                if (toAll)
                {
                    ExecuteRpc(view, methodName, parameters, LocalPlayer);
                }

                return;
            }

            var content = new Hashtable { { "v", view.ViewID }, { "m", methodName }, { "p", parameters } };
            bool buffered = target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered || target == RpcTarget.AllBufferedViaServer;
            bool viaServer = target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer;
            EventCaching caching = buffered ? EventCaching.AddToRoomCache : EventCaching.DoNotCache;
            if (target == RpcTarget.MasterClient)
            {
                if (IsMasterClient)
                {
                    ExecuteRpc(view, methodName, parameters, LocalPlayer);
                }
                else
                {
                    _client.RaiseEvent(RpcEvent, content, ReceiverGroup.MasterClient, null, caching, null);
                }

                return;
            }

            if (toAll && !viaServer)
            {
                ExecuteRpc(view, methodName, parameters, LocalPlayer);
            }

            _client.RaiseEvent(RpcEvent, content, viaServer ? ReceiverGroup.All : ReceiverGroup.Others, null, caching, null);
        }

        private static void ExecuteRpc(PhotonView view, string methodName, object[] parameters, Player sender)
        {
            var info = new PhotonMessageInfo(sender, view);
            bool found = false;
            foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
            {
                for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object[] arguments = method.Name == methodName && method.IsDefined(typeof(PunRPC), true) ? Arguments(method, parameters, info) : null;
                        if (arguments == null)
                        {
                            continue;
                        }

                        found = true;
                        try
                        {
                            // A method returning IEnumerator is only invoked, so its body never
                            // runs; PUN starts such RPCs as coroutines.
                            method.Invoke(behaviour, arguments);
                        }
                        catch (TargetInvocationException exception)
                        {
                            Debug.LogException(exception.InnerException ?? exception);
                        }
                    }
                }
            }

            if (!found)
            {
                string types = string.Join(", ", parameters.Select(p => p?.GetType().Name ?? "null"));
                Debug.LogError($"PhotonView with ID {view.ViewID} has no (non-static) method \"{methodName}\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: {types}");
            }
        }

        /// <summary>The call's arguments when the method takes these parameters (and maybe a PhotonMessageInfo last), else null.</summary>
        private static object[] Arguments(MethodInfo method, object[] parameters, PhotonMessageInfo info)
        {
            ParameterInfo[] declared = method.GetParameters();
            bool withInfo = declared.Length == parameters.Length + 1 && declared[declared.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            if (declared.Length != parameters.Length && !withInfo)
            {
                return null;
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = declared[i].ParameterType;
                if (parameters[i] == null ? type.IsValueType : !type.IsInstanceOfType(parameters[i]))
                {
                    return null;
                }
            }

            return withInfo ? parameters.Append(info).ToArray() : parameters;
        }

        private static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data, bool roomObject)
        {
            if (!InRoom)
            {
                Debug.LogError($"Failed to Instantiate prefab: {prefabName}. Client should be in a room. Current connectionStateDetailed: {_client.State}");
                return null;
            }

            GameObject prefab = PunPrefabRegistry.Get(prefabName);
            int viewCount = prefab != null ? prefab.GetComponentsInChildren<PhotonView>(true).Length : 0;
            if (viewCount == 0)
            {
                Debug.LogError($"Failed to Instantiate prefab: {prefabName}. {(prefab == null ? "It is not registered." : "It has no PhotonView.")}");
                return null;
            }

            int owner = roomObject ? 0 : LocalPlayer.ActorNumber;
            var viewIds = new int[viewCount];
            int next = owner * MAX_VIEW_IDS + 1;
            for (int i = 0; i < viewCount; i++)
            {
                while (_views.ContainsKey(next))
                {
                    next++;
                }

                viewIds[i] = next++;
            }

            var content = new Hashtable
            {
                { "n", prefabName }, { "p", position }, { "r", rotation }, { "g", group }, { "v", viewIds }, { "d", data }, { "o", owner }
            };
            GameObject instance = Spawn(content, LocalPlayer);
            _client.RaiseEvent(InstantiationEvent, content, ReceiverGroup.Others, null,
                roomObject ? EventCaching.AddToRoomCacheGlobal : EventCaching.AddToRoomCache, "instantiation " + viewIds[0]);
            return instance;
        }

        /// <summary>Instantiates a registered prefab inactive, gives its views their IDs and owner, activates it and calls OnPhotonInstantiate.</summary>
        private static GameObject Spawn(Hashtable content, Player sender)
        {
            var prefabName = (string)content["n"];
            var viewIds = (int[])content["v"];
            GameObject prefab = PunPrefabRegistry.Get(prefabName);
            if (prefab == null || viewIds.Any(id => FindView(id) != null))
            {
                Debug.LogError($"Failed to instantiate '{prefabName}' for {sender}: {(prefab == null ? "the prefab is not registered" : "its view IDs are in use")}.");
                return null;
            }

            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject instance = UnityEngine.Object.Instantiate(prefab, (Vector3)content["p"], (Quaternion)content["r"]);
            prefab.SetActive(wasActive);
            PhotonView[] views = instance.GetComponentsInChildren<PhotonView>(true);
            for (int i = 0; i < views.Length && i < viewIds.Length; i++)
            {
                views[i].ownerActorNr = (int)content["o"];
                views[i].instantiationId = viewIds[0];
                views[i].Group = (byte)content["g"];
                views[i].InstantiationData = (object[])content["d"];
                views[i].ViewID = viewIds[i];
            }

            _instantiated[viewIds[0]] = instance;
            instance.SetActive(wasActive);
            var info = new PhotonMessageInfo(sender, views[0]);
            foreach (IPunInstantiateMagicCallback callback in instance.GetComponents<IPunInstantiateMagicCallback>())
            {
                try
                {
                    callback.OnPhotonInstantiate(info);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }

            return instance;
        }

        private static void DestroyLocally(GameObject root)
        {
            foreach (PhotonView view in root.GetComponentsInChildren<PhotonView>(true))
            {
                UnregisterView(view, view.ViewID);
                _instantiated.Remove(view.ViewID);
            }

            UnityEngine.Object.Destroy(root);
        }

        private static void OnEvent(EventData data)
        {
            Player sender = CurrentRoom?.GetPlayer(data.Sender);
            switch (data.Code)
            {
                case RpcEvent:
                    var rpc = (Hashtable)data.CustomData;
                    PhotonView view = FindView((int)rpc["v"]);
                    if (view == null)
                    {
                        Debug.LogWarning($"Received RPC \"{rpc["m"]}\" for viewID {rpc["v"]} but this PhotonView does not exist! By: {sender}");
                        return;
                    }

                    ExecuteRpc(view, (string)rpc["m"], (object[])rpc["p"], sender);
                    break;
                case InstantiationEvent:
                    Spawn((Hashtable)data.CustomData, sender);
                    break;
                case DestroyEvent:
                    PhotonView destroyed = FindView((int)((Hashtable)data.CustomData)["v"]);
                    if (destroyed != null)
                    {
                        DestroyLocally(_instantiated.TryGetValue(destroyed.instantiationId, out GameObject root) ? root : destroyed.gameObject);
                    }

                    break;
            }
        }

        /// <summary>As PUN's auto clean-up: a leaving player's objects go on every other client.</summary>
        private static void OnPlayerLeft(Player player)
        {
            // The room's auto clean-up setting is not checked, so the objects always go; PUN keeps
            // them when CleanupCacheOnLeave is off.
            foreach (GameObject root in _instantiated.Values.Where(g => g != null).ToList())
            {
                if (root.GetComponentsInChildren<PhotonView>(true).FirstOrDefault()?.OwnerActorNr == player.ActorNumber)
                {
                    DestroyLocally(root);
                }
            }
        }

        /// <summary>As PUN on leaving a room: everything instantiated over the network is destroyed locally.</summary>
        private static void OnLeftRoom()
        {
            foreach (GameObject root in _instantiated.Values.Where(g => g != null).ToList())
            {
                DestroyLocally(root);
            }

            _instantiated.Clear();
        }
    }
}
