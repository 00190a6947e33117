using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Networking;
using Echo.Tests.Explore;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Tests.Guide
{
    /// <summary>
    /// The Guide behind its licence check (the stand-in licence server refuses every key): started as the start program does,
    /// logged in as guide.demo, its organisation's content loaded, hosting a session; its screens built as the scene holds them.
    /// </summary>
    public abstract class GuideSessionTests : EngineTests
    {
        /// <summary>The Guide started and logged in, its organisation's lists and catalog loaded as the content screen does.</summary>
        protected void LogIn()
        {
            _ = Server;
            StartApp("guide");
            EchoGuide.authentication.AuthenticateUser("guide.demo", "guide-demo-1");
            RunUntil(() => EchoGuide.authentication.HasAuthenticatedUser);
            bool loaded = false;
            EchoGuide.content.UpdateNeeded += (size, mandatory) => EchoGuide.content.UpdateCache();
            EchoGuide.content.CheckSuccessful += () => loaded = true;
            EchoGuide.content.LoadContentForGuide(false);
            RunUntil(() => loaded, 30);
        }

        /// <summary>Logged in and hosting: the session server screen's check run until the room is created.</summary>
        protected void Host()
        {
            LogIn();
            SessionServerUIManager server = Ui<SessionServerUIManager>();
            server.gameObject.SetActive(true);
            server.CheckServer();
            RunUntil(() => PhotonNetwork.InRoom && EchoGuide.multiplayer.SessionId != null);
        }

        /// <summary>The Guide hosting with the seed's user as a login sets it (no login screen, no content); its session id.</summary>
        protected string HostAsDemoUser()
        {
            _ = Server;
            StartApp("guide");
            EchoGuide.authentication.currentUser = Kit.DemoUser;
            string sessionId = null;
            EchoGuide.multiplayer.CreatedRoom += id => sessionId = id;
            EchoGuide.multiplayer.ConnectToCloudServer();
            RunUntil(() => sessionId != null && PhotonNetwork.InRoom);
            return sessionId;
        }

        /// <summary>
        /// A scene object, inactive: its component with its references filled (Kit.Wire) after the setup, and every localized
        /// text set to the key of its field's name, so a control shows which text it was given.
        /// </summary>
        protected static T Ui<T>(Component parent = null, Action<T> setup = null) where T : Component
        {
            var gameObject = new GameObject(typeof(T).Name, typeof(RectTransform));
            gameObject.SetActive(false);
            gameObject.transform.SetParent(parent ? parent.transform : null, false);
            if (!parent)
            {
                // The Guide's screens belong to its app scene, not to the lobby or scenario scenes loaded beside it.
                EchoGuide.MoveGameObjectToScene(gameObject);
            }

            var component = gameObject.AddComponent<T>();
            setup?.Invoke(component);
            Kit.Wire(component);
            foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                AppTestUtility.Keys(behaviour);
            }

            return component;
        }

        /// <summary>
        /// The scenario screen of the Guide's lobby page: the tile list, and the info panel with the loading panel, the player
        /// controls and the interactables tab; and the screen that follows the session for it. Activate the menu to wake them.
        /// </summary>
        protected static ScenarioUIManager ScenarioScreen(out GuideMenuManager menu)
        {
            Transform page = Kit.Menu<GuideMenuManager, GuideMenuPage>(out menu).transform;
            EchoGuide.MoveGameObjectToScene(menu.gameObject);
            ScenarioUIManager screen = Ui<ScenarioUIManager>(page);
            ScenarioTileList tiles = screen.scenarioSelection;
            Kit.Set(tiles, "scenarioTileObject", Kit.Prefab<ScenarioTile>(typeof(LayoutElement)).gameObject);
            Kit.Set(tiles, "emptyScenarioTileObject", Kit.Prefab<EmptyScenarioTile>(typeof(LayoutElement)).gameObject);
            Kit.Scroll(Kit.Get<ScrollRect>(tiles, "scenarioScrollview"));
            ScenarioInfoHolder info = screen.scenarioInfoHolder;
            GameObject tab = Kit.Get<GameObject>(info, "_scenarioInteractablesPage");
            tab.SetActive(false);
            GuideScenarioInteractablesList interactables = screen.interactableSelection;
            interactables.transform.SetParent(tab.transform, false);
            InteractableTile tile = Kit.Prefab<InteractableTile>(typeof(LayoutElement));
            Kit.Set(tile, "parameterEntryPrefab", Kit.Prefab<ParameterEntry>().gameObject);
            Kit.Set(interactables, "interactableTileObject", tile.gameObject);
            Kit.Set(interactables, "emptyInteractableTileObject", Kit.Prefab<EmptyInteractableTile>(typeof(LayoutElement)).gameObject);
            Kit.Scroll(Kit.Get<ScrollRect>(interactables, "interactableScrollview"));
            ScenarioLoading loading = Ui<ScenarioLoading>(info);
            ScenarioPlayerControls controls = Ui<ScenarioPlayerControls>(info);
            // Once loaded, the scene swaps the loading panel for the player controls.
            Kit.Get<UnityEngine.Events.UnityEvent>(loading, "_onLoadingComplete").AddListener(() =>
            {
                loading.gameObject.SetActive(false);
                controls.gameObject.SetActive(true);
            });
            Ui<GuideUIManager>(page, g =>
            {
                Kit.Set(g, "_scenarioLoading", loading);
                Kit.Set(g, "_scenarioPlayerControls", controls);
            }).gameObject.SetActive(true);
            info.gameObject.SetActive(false);
            screen.gameObject.SetActive(true);
            return screen;
        }

        /// <summary>The scenario list filled and the seed's published scenario picked from its tile.</summary>
        protected static ScenarioTile Pick(ScenarioUIManager screen)
        {
            Engine.Tick();
            screen.UpdateScenarioList();
            ScenarioTile tile = screen.scenarioSelection.GetComponentInChildren<ScenarioTile>();
            tile.SelectScenario();
            return tile;
        }

        /// <summary>
        /// The picked scenario loaded for the session as the loading panel does it: the play mode confirmed in the popup, the
        /// participants prepared, the scenario scenes entered (the model scene holds the seed's pump), until every client has
        /// initialised the scenario and the player controls show.
        /// </summary>
        protected static void LoadScenario(ScenarioUIManager screen, GuideMenuManager menu, bool individual = false)
        {
            ScenarioLoading loading = screen.GetComponentInChildren<ScenarioLoading>();
            EchoGuide.LoadedScenarioScenes += PumpInScene;
            if (individual)
            {
                loading.LoadSinglePlayerScenario();
            }
            else
            {
                loading.LoadMultiplayerScenario();
            }

            menu.defaultPopup.Confirm();
            Button enter = Kit.Get<Button>(loading, "_loadSceneButton");
            RunUntil(() => enter.interactable);
            loading.LoadScenarioScene();
            RunUntil(() => !loading.gameObject.activeSelf);
        }

        /// <summary>The seed's pump as the model scene holds it: "Aan" switches its lamp on, a gauge fills with its "Toerental".</summary>
        private static void PumpInScene() =>
            Kit.Interactable(Kit.Pump, "Pomp", ("Aan", typeof(Scenario.ParameterToggleGameObjects)), ("Toerental", typeof(Scenario.ParameterFillImage)));

        /// <summary>Hosting with one participant, the seed's scenario picked on the scenario screen and loaded for both.</summary>
        protected Participant Session(out ScenarioUIManager screen, out GuideMenuManager menu, bool individual = false)
        {
            Host();
            Participant explore = Join();
            screen = ScenarioScreen(out menu);
            menu.gameObject.SetActive(true);
            Pick(screen);
            LoadScenario(screen, menu, individual);
            return explore;
        }

        protected static string Text(Component component) => component.GetComponentInChildren<TMP_Text>(true).text;

        protected static Participant Join() => new Participant(PhotonNetwork.CurrentRoom.Name);
    }

    /// <summary>
    /// An Explore as the Guide meets it: a second Photon client in the Guide's room that records the events it gets and
    /// answers the Guide's steps with the events an Explore raises (two apps cannot share this process).
    /// </summary>
    public sealed class Participant
    {
        public readonly LoadBalancingClient Client = new LoadBalancingClient();
        public readonly List<EventData> Received = new List<EventData>();

        private static readonly Dictionary<MultiplayerEvent, MultiplayerEvent> Answers = new Dictionary<MultiplayerEvent, MultiplayerEvent>
        {
            { MultiplayerEvent.PREPARE_SCENARIO, MultiplayerEvent.EXPLORE_COMPLETED_SCENARIO_DOWNLOAD_PROCESS },
            { MultiplayerEvent.START_SCENARIO_SCENE_LOAD, MultiplayerEvent.EXPLORE_LOADED_SCENARIO },
            { MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, MultiplayerEvent.EXPLORE_INITIALIZED_SCENARIO_SCENE },
            { MultiplayerEvent.RETURN_TO_LOBBY, MultiplayerEvent.EXPLORE_LOADDED_LOBBY },
        };

        /// <param name="answers">False for one that never answers, as an Explore still downloading.</param>
        public Participant(string room, bool answers = true)
        {
            if (answers)
            {
                Client.EventReceived += OnEvent;
            }
            Client.ConnectToMasterServer();
            EngineTests.RunUntil(() => Client.State == ClientState.ConnectedToMasterServer);
            Client.OpJoinRoom(new EnterRoomParams { RoomName = room });
            EngineTests.RunUntil(() => Client.State == ClientState.Joined || Client.State == ClientState.ConnectedToMasterServer);
        }

        public int Actor => Client.LocalPlayer.ActorNumber;

        public bool Got(MultiplayerEvent code) => Received.Any(e => e.Code == (byte)code);

        public void Raise(MultiplayerEvent code, object content = null, ReceiverGroup to = ReceiverGroup.MasterClient)
        {
            Client.OpRaiseEvent((byte)code, content, new RaiseEventOptions { Receivers = to }, SendOptions.SendReliable);
        }

        /// <summary>
        /// Its avatar as an Explore's PlayerSpawnSystem makes it: instantiated over PUN (the instantiation event as the Photon
        /// stand-in sends it), then announced by view id.
        /// </summary>
        public void SpawnProxy()
        {
            Hashtable instantiation = GuideStandIn.Instantiation(PunPrefabs.PLAYER_PROXY, Actor, out int viewId);
            Client.OpRaiseEvent(GuideStandIn.PUN_INSTANTIATION_EVENT, instantiation, new RaiseEventOptions { Receivers = ReceiverGroup.Others }, SendOptions.SendReliable);
            Raise(MultiplayerEvent.INSTANTIATION, viewId, ReceiverGroup.Others);
        }

        /// <summary>Its microphone in the Guide's voice room (named after the session's encrypted id), recording.</summary>
        public Recorder Voice(out UnityVoiceClient voice)
        {
            var gameObject = new GameObject("Participant Voice");
            Recorder microphone = gameObject.AddComponent<Recorder>();
            microphone.RecordingEnabled = true;
            voice = gameObject.AddComponent<UnityVoiceClient>();
            LoadBalancingClient client = voice.Client;
            voice.ConnectUsingSettings();
            EngineTests.RunUntil(() => client.State == ClientState.ConnectedToMasterServer);
            client.OpJoinRoom(new EnterRoomParams { RoomName = (string)Client.CurrentRoom.CustomProperties["SessionId"] });
            EngineTests.RunUntil(() => client.InRoom);
            return microphone;
        }

        public void Leave()
        {
            Client.OpLeaveRoom(false);
            EngineTests.RunUntil(() => !Client.InRoom);
        }

        private void OnEvent(EventData data)
        {
            Received.Add(data);
            if (Answers.TryGetValue((MultiplayerEvent)data.Code, out MultiplayerEvent answer))
            {
                Raise(answer);
            }
            else if (data.Code == GuideStandIn.PUN_INSTANTIATION_EVENT && (string)((Hashtable)data.CustomData)["n"] == PunPrefabs.SCENARIO_SYNCHRONIZER)
            {
                Raise(MultiplayerEvent.CLIENT_SYNCHRONIZATION_READY);
            }
        }
    }
}
