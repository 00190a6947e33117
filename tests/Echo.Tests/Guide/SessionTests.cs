using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Api;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Echo.Tests.Guide
{
    public class SessionTests : GuideSessionTests
    {
        [Fact]
        public void HostingCreatesTheRoomAndShowsItsSessionId()
        {
            LogIn();
            SessionServerUIManager server = Ui<SessionServerUIManager>();
            GameObject field = Engine.CreatePrefab("Session Id Field");
            field.AddComponent<TextMeshProUGUI>();
            // The lobby page with the session id in its header opens once the server check succeeds.
            SessionIdDisplay display = Ui<SessionIdDisplay>(null, d => Kit.Set(d, "sessionIdFieldPrefab", field));
            server.onServerSuccess.AddListener(() => display.gameObject.SetActive(true));
            server.gameObject.SetActive(true);

            server.CheckServer();
            RunUntil(() => display.gameObject.activeSelf);

            string sessionId = EchoGuide.multiplayer.SessionId;
            // The session id is four characters long.
            Assert.Equal(4, sessionId.Length);
            // The display spreads the id over its fields, so their texts joined give the id back.
            Assert.Equal(sessionId, string.Concat(display.GetComponentsInChildren<TMP_Text>().Select(t => t.text)));
            Assert.True(SceneManager.GetSceneByName(EchoApp.DEFAULT_LOBBY_SCENE_NAME).isLoaded);
            // The room as an Explore finds it: its session id, language, version and colour encrypted, and the content to fetch.
            ExitGames.Client.Photon.Hashtable properties = PhotonNetwork.CurrentRoom.CustomProperties;
            Assert.Equal(new[] { sessionId, "nl", Application.version, "1E88E5" },
                new[] { "SessionId", "Language", "AppVersion", "OrganisationColor" }.Select(key => EncryptionUtility.DecryptString((string)properties[key])));
            Assert.Equal(new[] { "7240ef63-b0b3-4bc2-bf6d-5b1b8840967d" }, AddressableContentInfo.FromJson((string)properties["AddressableContentInfo"], true).modelIdentifiers);
            // The refused licence holds no "Concurrent Explore" field: the room takes the most it can.
            Assert.Equal(GuideMultiplayerSystem.MAX_ROOM_SIZE, PhotonNetwork.CurrentRoom.MaxPlayers);
        }

        [Theory]
        [InlineData("online", "serverStatusConnectionCloud")]
        [InlineData("offline", "serverStatusConnectionOffline")]
        [InlineData("no relay", "serverStatusConnectionNone")]
        public void TheServerCheckConnectsTheWayItCanAndSaysSo(string network, string status)
        {
            LogIn();
            if (network == "offline")
            {
                // The connection check finds no internet.
                Kit.Set(EchoGuide.connection, "_forceOffline", true);
                EchoGuide.connection.CheckConnection();
            }
            else if (network == "no relay")
            {
                // Nothing listens on port 1, so reaching the relay fails.
                Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:1");
            }

            SessionServerUIManager server = Ui<SessionServerUIManager>();
            bool failed = false;
            server.onServerFail.AddListener(() => failed = true);
            server.gameObject.SetActive(true);

            server.CheckServer();
            // The status text is set first, then the check ends in the room or in failure.
            RunUntil(() => Text(server) == status);
            RunUntil(() => PhotonNetwork.InRoom || failed);

            // Only the run without a relay fails.
            Assert.Equal(network == "no relay", failed);
            if (network == "offline")
            {
                // Offline, the session id is the last part of this machine's address.
                IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork);
                Assert.Equal(address.ToString().Split('.')[3].PadLeft(4, '0'), EchoGuide.multiplayer.SessionId);
            }
        }

        [Fact]
        public void BackToTheListReturnsEveryoneToTheLobby()
        {
            Participant explore = Session(out ScenarioUIManager screen, out GuideMenuManager menu);
            var errors = new List<string>();
            // Errors are only collected while returning to the lobby; the handler is removed
            // before the asserts.
            Application.LogCallback log = (message, _, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    errors.Add(message);
                }
            };
            Application.logMessageReceived += log;

            screen.BackToScenarioList();
            // One frame lets the popup open before its text is read.
            Engine.Tick();
            string asked = Kit.Get<TMP_Text>(menu.defaultPopup, "popupText").text;
            menu.defaultPopup.Confirm();
            RunUntil(() => screen.scenarioSelection.gameObject.activeSelf);
            Application.logMessageReceived -= log;

            Assert.Empty(errors);
            Assert.Equal("scenarioPopupLobbyText", asked);
            Assert.True(SceneManager.GetSceneByName(EchoApp.DEFAULT_LOBBY_SCENE_NAME).isLoaded);
            Assert.False(EchoGuide.HasLoadedScenarioScenes);
            Assert.Equal(ScenarioState.NONE, EchoGuide.scenarioPlaying.CurrentState);
            Assert.True(explore.Got(MultiplayerEvent.RETURN_TO_LOBBY));
            Assert.False((bool)PhotonNetwork.CurrentRoom.CustomProperties["ScenarioIsStarted"]);
            // Returning to the lobby sets the play mode back to GROUP.
            Assert.Equal(ScenarioPlayMode.GROUP, (ScenarioPlayMode)PhotonNetwork.MasterClient.CustomProperties["ScenarioPlayMode"]);
            Assert.Null(UnityEngine.Object.FindObjectOfType<ScenarioSynchronizer>());
            Assert.Equal(new Vector3(0, 3, -3), EchoGuide.spectating.transform.Find("Overwatch").position);
        }

        [Fact]
        public void LoggingOutEndsTheSession()
        {
            Participant explore = Session(out _, out _);

            EchoGuide.authentication.Logout();
            RunUntil(() => !PhotonNetwork.IsConnected && !EchoGuide.HasLoadedScenarioScenes);
            // Once the Guide is gone, the participant is alone in the room.
            RunUntil(() => explore.Client.CurrentRoom.PlayerCount == 1);

            Assert.False(SceneManager.GetSceneByName(EchoApp.DEFAULT_LOBBY_SCENE_NAME).isLoaded);
            Assert.Equal(ScenarioState.NONE, EchoGuide.scenarioPlaying.CurrentState);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AParticipantLeavingTheScenarioIsToldInAPopup(bool inScenario)
        {
            GuideMenuManager menu;
            Participant explore;
            if (inScenario)
            {
                explore = Session(out _, out menu);
            }
            else
            {
                Host();
                explore = Join();
                ScenarioScreen(out menu);
                menu.gameObject.SetActive(true);
            }

            explore.Leave();
            RunUntil(() => PhotonNetwork.CurrentRoom.PlayerCount == 1);
            // One frame lets the menu react to the participant leaving.
            Engine.Tick();

            // In the lobby a participant may come and go unannounced.
            Assert.Equal(inScenario, menu.defaultPopup.IsOpened);
            // With no popup opened, its text stays empty.
            Assert.Equal(inScenario ? "_guidePopupClientLeftText" : "", Kit.Get<TMP_Text>(menu.defaultPopup, "popupText").text);
        }
    }
}
