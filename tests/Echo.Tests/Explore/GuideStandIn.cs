using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Networking;
using Echo.Shared.Api;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Echo.Tests.Explore
{
    /// <summary>
    /// The Guide's side of a session in the test's process: a plain Photon client on the relay that hosts a room with the
    /// properties GuideMultiplayerSystem.CreateRoomOptions sets, and raises the Guide's events (two EchoApps cannot live in
    /// one process). It also stands for another participant (Join).
    /// </summary>
    internal sealed class GuideStandIn
    {
        public const string SESSION_ID = "4821";
        public const string ROOM = GuidePUNSession.ROOM_NAME_PREFIX + "1";
        public const byte PUN_RPC_EVENT = 200;
        public const byte PUN_INSTANTIATION_EVENT = 202;

        public readonly LoadBalancingClient Client = new LoadBalancingClient();
        public readonly List<EventData> Received = new List<EventData>();

        public GuideStandIn()
        {
            Client.EventReceived += Received.Add;
        }

        public static string Model => (string)Kit.Seed["models"][0]["modelIdentifier"];

        /// <summary>The room properties as the Guide sets them for the seed organisation (its voice chat ready).</summary>
        public static Hashtable RoomProperties(string sessionId = SESSION_ID, params string[] models)
        {
            UserInOrganization user = Kit.DemoUser;
            var content = new AddressableContentInfo
            {
                catalogStorageName = user.storage, catalogStorageUrl = user.blob_storage_url, catalogStorageSasToken = user.blob_storage_sas_token,
                modelIdentifiers = models
            };
            var files = new FileContentInfo
            {
                organization = user.organization, fileStorageName = user.storage, fileStorageSasToken = user.blob_storage_sas_token,
                fileStorageEnvironment = user.licensetype, fileStorageUrl = user.blob_storage_url, apiUrl = user.api_url,
                apiSubscriptionKey = user.api_subscription_key
            };
            return new Hashtable
            {
                { "ScenarioIsStarted", false }, { "VoiceChatReady", true }, { "SessionId", EncryptionUtility.EncryptString(sessionId) },
                { "OrganisationColor", EncryptionUtility.EncryptString("1E88E5") }, { "Language", EncryptionUtility.EncryptString(user.language) },
                { "AddressableContentInfo", content.ToJson(prettyPrint: true) }, { "FileContentInfo", files.ToJson(true) },
                { "UsesOrganizationLobby", false }, { "AppVersion", EncryptionUtility.EncryptString(Application.version) }
            };
        }

        public GuideStandIn Host(Hashtable properties = null, byte maxPlayers = GuideMultiplayerSystem.MAX_ROOM_SIZE)
        {
            properties ??= RoomProperties();
            var options = new RoomOptions
            {
                MaxPlayers = maxPlayers, CustomRoomProperties = properties, CustomRoomPropertiesForLobby = properties.Keys.Cast<string>().ToArray()
            };
            return Enter(() => Client.OpCreateRoom(new EnterRoomParams { RoomName = ROOM, RoomOptions = options }));
        }

        public GuideStandIn Join() => Enter(() => Client.OpJoinRoom(new EnterRoomParams { RoomName = ROOM }));

        private GuideStandIn Enter(Func<bool> enter)
        {
            Client.ConnectToMasterServer();
            EngineTests.RunUntil(() => Client.State == ClientState.ConnectedToMasterServer);
            enter();
            EngineTests.RunUntil(() => Client.InRoom);
            return this;
        }

        public int Players => Client.CurrentRoom.PlayerCount;

        public void Raise(MultiplayerEvent code, object content = null) => Raise((byte)code, content, EventCaching.DoNotCache);

        public bool Got(MultiplayerEvent code) => Received.Any(e => e.Code == (byte)code);

        /// <summary>PUN's instantiation of a registered prefab (a room object, else owned by this client); its view id.</summary>
        public int Instantiate(string prefab, bool roomObject)
        {
            Raise(PUN_INSTANTIATION_EVENT, Instantiation(prefab, roomObject ? 0 : Client.LocalPlayer.ActorNumber, out int viewId), EventCaching.AddToRoomCacheGlobal);
            return viewId;
        }

        /// <summary>The content of PUN's instantiation event as the Photon stand-in sends it: the owner's first view id.</summary>
        public static Hashtable Instantiation(string prefab, int owner, out int viewId)
        {
            viewId = owner * PhotonNetwork.MAX_VIEW_IDS + 1;
            return new Hashtable
            {
                { "n", prefab }, { "p", Vector3.zero }, { "r", Quaternion.identity }, { "g", (byte)0 }, { "v", new[] { viewId } }, { "d", null }, { "o", owner }
            };
        }

        /// <summary>An RPC to the others, as PUN sends one.</summary>
        public void Rpc(int viewId, string method, params object[] parameters)
        {
            Raise(PUN_RPC_EVENT, new Hashtable { { "v", viewId }, { "m", method }, { "p", parameters } }, EventCaching.DoNotCache);
        }

        private void Raise(byte code, object content, EventCaching caching)
        {
            Client.OpRaiseEvent(code, content, new RaiseEventOptions { Receivers = ReceiverGroup.Others, CachingOption = caching }, SendOptions.SendReliable);
        }
    }

    /// <summary>Explore's tests: the app started as the start program does, the Guide stood in for, screens built as the scene holds them.</summary>
    public abstract class ExploreTests : EngineTests
    {
        internal readonly GuideStandIn Guide = new GuideStandIn();

        /// <summary>Explore started into its lobby, with the stand-in server.</summary>
        protected void StartExplore()
        {
            _ = Server;
            StartApp("explore");
            RunUntil(() => EchoExplore.CurrentState == ExploreState.LOADED_LOBBY);
        }

        protected static void ConnectToCloud()
        {
            bool inLobby = false;
            EchoExplore.multiplayer.JoinedPhotonLobby += () => inLobby = true;
            EchoExplore.multiplayer.ConnectToCloudServer();
            RunUntil(() => inLobby);
        }

        /// <summary>Explore started and in the guide's room, as the session id screen joins it.</summary>
        protected void JoinSession()
        {
            StartExplore();
            JoinStartedSession();
        }

        protected void JoinStartedSession()
        {
            Guide.Host();
            ConnectToCloud();
            EchoExplore.multiplayer.ConnectToGuideUsingSessionId(GuideStandIn.SESSION_ID);
            RunUntil(() => EchoExplore.CurrentState == ExploreState.WAITING_FOR_SCENARIO && Guide.Players == 2);
        }

        /// <summary>
        /// A screen of the Explore menu as the scene holds it: on the menu's page, under the menu with its popup; texts read
        /// the names of their fields. The screen wakes when the menu is activated.
        /// </summary>
        protected static T Screen<T>(out ExploreMenuManager menu) where T : Component
        {
            T screen = AppTestUtility.Keys(Kit.Add<T>(Kit.Menu<ExploreMenuManager, ExploreMenuPage>(out menu)));
            foreach (FadeableElement element in menu.GetComponentsInChildren<FadeableElement>(true))
            {
                element.gameObject.AddComponent<CanvasGroup>();
            }

            return screen;
        }
    }
}
