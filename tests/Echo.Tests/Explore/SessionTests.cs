using System.Linq;
using Echo.Networking;
using Echo.Shared.Api;
using ExitGames.Client.Photon;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

namespace Echo.Tests.Explore
{
    /// <summary>Connecting and joining a guide's session.</summary>
    public class SessionTests : ExploreTests
    {
        /// <summary>The session id screen with its four digits and a keypad; the menu is still asleep.</summary>
        private static SessionIdInput SessionIdScreen(out SessionIdKeypad keypad, out ExploreMenuManager menu)
        {
            SessionIdInput input = Screen<SessionIdInput>(out menu);
            // One input field per digit of SESSION_ID, named as the scene names them.
            Kit.Set(input, "sessionIdInputFields", Enumerable.Range(0, 4).Select(i => Kit.Add<TMP_InputField>(input, $"Digit {i}")).ToArray());
            keypad = Kit.Add<SessionIdKeypad>(input);
            return input;
        }

        private static string Status(SessionIdInput input) => Kit.Get<TMP_Text>(input, "sessionIdStatusText").text;

        [Fact]
        public void CloudConnectionShowsConnectedAndJoinsTheLobby()
        {
            StartExplore();
            CloudUIManager cloud = Screen<CloudUIManager>(out ExploreMenuManager menu);
            bool shown = false;
            Kit.Get<UnityEvent>(cloud, "onCloudConnectionSuccess").AddListener(() => shown = true);
            menu.gameObject.SetActive(true);

            // What the connection screen's success event calls.
            EchoExplore.multiplayer.ConnectToCloudServer();
            RunUntil(() => shown);

            Assert.Equal("_cloudStatusConnected", Kit.Get<TMP_Text>(cloud, "cloudStatusText").text);
            Assert.Equal(ServerConnectionType.CLOUD, EchoExplore.multiplayer.ServerConnection);
            Assert.Equal(ExploreState.WAITING_FOR_CONNECTION_WITH_GUIDE, EchoExplore.CurrentState);
        }

        [Fact]
        public void SessionIdTypedOnTheKeypadJoinsTheGuidesRoom()
        {
            StartExplore();
            Guide.Host();
            SessionIdInput input = SessionIdScreen(out SessionIdKeypad keypad, out ExploreMenuManager menu);
            bool accepted = false;
            Kit.Get<UnityEvent>(input, "onSessionIdAccepted").AddListener(() => accepted = true);
            menu.gameObject.SetActive(true);
            ConnectToCloud();

            foreach (char digit in GuideStandIn.SESSION_ID)
            {
                keypad.KeypadPress(digit.ToString());
            }

            // Enter submits the typed id, as the keypad's confirm would.
            Keyboard.current.enterKey.Press();
            RunUntil(() => EchoExplore.CurrentState == ExploreState.WAITING_FOR_SCENARIO && Guide.Players == 2);

            Assert.True(accepted);
            Assert.Equal("sessionIdStatusSuccess", Status(input));
        }

        [Fact]
        public void WithoutAConnectionTheSessionIdJoinsTheGuidesLocalServer()
        {
            StartExplore();
            Guide.Host();
            // Forces the connection check to find no connection. The wait lets the session screen
            // see that result when it is built.
            Kit.Set(EchoExplore.connection, "_forceOffline", true);
            EchoExplore.connection.CheckConnection();
            RunUntil(() => EchoExplore.connection.CheckedConnection);
            SessionIdInput input = SessionIdScreen(out SessionIdKeypad keypad, out ExploreMenuManager menu);
            menu.gameObject.SetActive(true);

            foreach (char digit in GuideStandIn.SESSION_ID)
            {
                keypad.KeypadPress(digit.ToString());
            }

            input.Connect();
            RunUntil(() => Guide.Players == 2);

            Assert.Equal(ServerConnectionType.OFFLINE, EchoExplore.multiplayer.ServerConnection);
            Assert.Equal("sessionIdStatusSuccess", Status(input));
        }

        [Theory]
        [InlineData("", "", "sessionIdStatusEmpty")]
        [InlineData("1111", "", "sessionIdStatusInvalid")]
        [InlineData(GuideStandIn.SESSION_ID, "version", "sessionIdStatusVersion")]
        [InlineData(GuideStandIn.SESSION_ID, "full", "sessionIdStatusMax")]
        [InlineData(GuideStandIn.SESSION_ID, "started", "sessionIdStatusStarted")]
        [InlineData(GuideStandIn.SESSION_ID, "voice", "sessionIdStatusPrepared")]
        [InlineData(GuideStandIn.SESSION_ID, "content", "sessionIdStatusContent")]
        [InlineData(GuideStandIn.SESSION_ID, "organisation", "sessionIdStatusContent")]
        public void ARefusedJoinShowsItsReason(string typed, string mistake, string status)
        {
            StartExplore();
            // Only the "content" case lists a model in the room's content; every other case lists
            // none.
            Hashtable properties = GuideStandIn.RoomProperties(GuideStandIn.SESSION_ID, mistake == "content" ? new[] { GuideStandIn.Model } : new string[0]);
            // Any version other than this app's is refused.
            properties["AppVersion"] = EncryptionUtility.EncryptString(mistake == "version" ? "0.0.1" : Application.version);
            properties["ScenarioIsStarted"] = mistake == "started";
            properties["VoiceChatReady"] = mistake != "voice";
            if (mistake == "organisation")
            {
                // Content stored for another organisation than the room's.
                PlayerPrefs.SetString("LatestContentStorageName", "AnotherOrganisation");
            }

            // A room for one player is already full with the Guide in it.
            Guide.Host(properties, (byte)(mistake == "full" ? 1 : GuideMultiplayerSystem.MAX_ROOM_SIZE));
            SessionIdInput input = SessionIdScreen(out SessionIdKeypad keypad, out ExploreMenuManager menu);
            menu.gameObject.SetActive(true);
            ConnectToCloud();
            // An empty id and an id no room has are refused before any room is joined.
            foreach (char digit in typed)
            {
                keypad.KeypadPress(digit.ToString());
            }

            input.Connect();
            // Waits until the attempt is over, whatever its outcome.
            RunUntil(() => !EchoExplore.multiplayer.ConnectingToGuide);

            Assert.Equal(status, Status(input));
            // After a refusal the connect button works again, and the Guide is still alone.
            Assert.True(Kit.Get<UnityEngine.UI.Button>(input, "sessionConnectButton").interactable);
            Assert.Equal(1, Guide.Players);
        }
    }
}
