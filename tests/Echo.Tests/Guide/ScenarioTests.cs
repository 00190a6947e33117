using System.Linq;
using System.Text;
using Echo.Networking;
using Echo.Scenario;
using Echo.Tests.Explore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests.Guide
{
    public class ScenarioTests : GuideSessionTests
    {
        /// <summary>
        /// Reads the text of a row's parameterValue field, which is compared as a string such as
        /// "True" or "0".
        /// </summary>
        private static string Value(ParameterEntry row) => Kit.Get<TMP_Text>(row, "parameterValue").text;

        /// <summary>The changes the participant got in the RPCs of the Guide's synchronizer (PUN's RPC event), oldest first.</summary>
        private static JObject[] Synchronized(Participant explore) => explore.Received.Where(e => e.Code == GuideStandIn.PUN_RPC_EVENT)
            .Select(e => (byte[])((object[])((ExitGames.Client.Photon.Hashtable)e.CustomData)["p"])[0]).Where(bytes => bytes.Length > 0)
            .SelectMany(bytes => JsonConvert.DeserializeObject<string[]>(Encoding.UTF8.GetString(bytes))).Select(JObject.Parse).ToArray();

        /// <summary>
        /// Gives the parameter rows of the tile titled Pomp in tile order. The first row is Aan,
        /// which the last test reads.
        /// </summary>
        private static ParameterEntry[] PumpRows(ScenarioUIManager screen) =>
            screen.GetComponentsInChildren<InteractableTile>().First(t => t.Entry.title == "Pomp").GetComponentsInChildren<ParameterEntry>();

        [Fact]
        public void PickingAScenarioShowsItsSummaryAndItsInteractablesValues()
        {
            Host();
            ScenarioUIManager screen = ScenarioScreen(out GuideMenuManager menu);
            menu.gameObject.SetActive(true);

            ScenarioTile tile = Pick(screen);
            ScenarioInfoHolder info = screen.scenarioInfoHolder;
            info.ShowScenarioInteractables(true);
            // Interactable tiles appear over frames, so the test runs until both tiles exist
            // before reading them.
            RunUntil(() => info.GetComponentsInChildren<InteractableTile>().Length == 2);

            Assert.Equal(("Pomp opstarten", "Controlekamer"), (tile.scenarioTitle.text, tile.scenarioModel.text));
            Assert.Equal("Pomp opstarten", EchoGuide.scenarios.SelectedScenario.scenarioContent.meta.title);
            Assert.Equal("Start de pomp en volg het toerental.", Kit.Get<TMP_Text>(info, "_scenarioDescription").text);
            Assert.False(screen.scenarioSelection.gameObject.activeSelf);
            Assert.Equal(new[] { "Aan False", "Toerental 0", "Stand 1" }, PumpRows(screen).Select(row => row.ParameterName + " " + Value(row)));
        }

        [Theory]
        [InlineData(false, ScenarioPlayMode.GROUP)]
        [InlineData(true, ScenarioPlayMode.INDIVIDUAL)]
        public void LoadingTheScenarioPreparesAndEntersItWithTheParticipants(bool individual, ScenarioPlayMode mode)
        {
            // The individual flag passed to Session decides the play mode that the participant is
            // told and that the master client publishes.
            Participant explore = Session(out ScenarioUIManager screen, out _, individual);

            // The participant was told what to prepare, to load the scenes, and which scenario instance is its own.
            var prepared = JsonConvert.DeserializeObject<ScenarioLoadInfo>((string)explore.Received.First(e => e.Code == (byte)MultiplayerEvent.PREPARE_SCENARIO).CustomData);
            Assert.Equal(("Pomp opstarten", mode), (prepared.scenarioTitle, prepared.playMode));
            Assert.True(explore.Got(MultiplayerEvent.START_SCENARIO_SCENE_LOAD));
            // Explores evaluate the relations a user's change sets off themselves: the seed's relation on the pump's switch.
            Assert.Contains("08818dbe-cbcd-4373-a675-e1964272a1b9",
                Encoding.UTF8.GetString((byte[])explore.Received.First(e => e.Code == (byte)MultiplayerEvent.GUIDE_INITIALIZING_SCENARIO_SCENE).CustomData));
            Assert.Equal(0, ((object[])explore.Received.First(e => e.Code == (byte)MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE).CustomData)[1]);
            // Entering is recorded in the master client's and the room's properties, and the Guide
            // ends in INITIALIZED_SCENARIO_VALUES with its back button usable.
            Assert.Equal(mode, (ScenarioPlayMode)PhotonNetwork.MasterClient.CustomProperties["ScenarioPlayMode"]);
            Assert.True((bool)PhotonNetwork.CurrentRoom.CustomProperties["ScenarioIsStarted"]);
            Assert.True(EchoGuide.HasLoadedScenarioScenes);
            Assert.Equal(ScenarioState.INITIALIZED_SCENARIO_VALUES, EchoGuide.scenarioPlaying.CurrentState);
            Assert.True(screen.scenarioInfoHolder.backButton.interactable);
        }

        [Fact]
        public void AParticipantLeavingBeforeItPreparedLetsTheOthersEnter()
        {
            Host();
            Participant explore = Join();
            // A second participant in the same room that does not answer, so it holds the enter
            // button back.
            Participant downloading = new Participant(PhotonNetwork.CurrentRoom.Name, answers: false);
            ScenarioUIManager screen = ScenarioScreen(out GuideMenuManager menu);
            menu.gameObject.SetActive(true);
            Pick(screen);
            ScenarioLoading loading = screen.GetComponentInChildren<ScenarioLoading>();
            Button enter = Kit.Get<Button>(loading, "_loadSceneButton");

            loading.LoadMultiplayerScenario();
            // The load asks for confirmation first, and the preparation request goes out only
            // after it.
            menu.defaultPopup.Confirm();
            RunUntil(() => explore.Got(MultiplayerEvent.PREPARE_SCENARIO));
            // Thirty more frames show that the button waits on the silent participant and not on
            // time alone.
            Engine.RunFrames(30);
            Assert.False(enter.interactable);
            downloading.Leave();

            // Once that participant leaves, only the answering one is waited for, and the button
            // turns interactable.
            RunUntil(() => enter.interactable);
        }

        [Theory]
        [InlineData(false, "_scenarioLoadingPopupNoParticipantsText")]
        [InlineData(true, "_scenarioLoadingPopupMultiplayer")]
        public void WithoutParticipantsOrDeclinedTheScenarioStaysInTheLobby(bool participant, string text)
        {
            Host();
            Participant explore = participant ? Join() : null;
            ScenarioUIManager screen = ScenarioScreen(out GuideMenuManager menu);
            menu.gameObject.SetActive(true);
            Pick(screen);
            ScenarioLoading loading = screen.GetComponentInChildren<ScenarioLoading>();

            loading.LoadMultiplayerScenario();
            // One tick shows the popup before its text is read.
            Engine.Tick();
            string shown = Kit.Get<TMP_Text>(menu.defaultPopup, "popupText").text;
            // The popup is declined when there is a participant and confirmed when there is none.
            // In both cases the load button stays usable and the room is not marked started.
            if (participant)
            {
                menu.defaultPopup.Cancel();
            }
            else
            {
                menu.defaultPopup.Confirm();
            }

            Assert.Equal(text, shown);
            Assert.True(Kit.Get<Button>(loading, "_loadMultiplayerButton").interactable);
            Assert.False((bool)PhotonNetwork.CurrentRoom.CustomProperties["ScenarioIsStarted"]);
        }

        [Fact]
        public void TheControlsRunTheScenarioForTheParticipants()
        {
            Participant explore = Session(out ScenarioUIManager screen, out _);
            ScenarioPlayerControls controls = screen.GetComponentInChildren<ScenarioPlayerControls>();

            controls.StartScenario();
            // 75 frames bring the timer to "00:00:01", and the back button is read while the
            // scenario runs.
            Engine.RunFrames(75);
            string timer = Kit.Get<TMP_Text>(controls, "timerText").text;
            bool backWhileRunning = screen.scenarioInfoHolder.backButton.interactable;
            controls.PauseScenario();
            // Starting after a pause continues the scenario, so the told list expects CONTINUED
            // here rather than a second STARTED.
            controls.StartScenario();
            controls.StopScenario();
            // Play stays off after a stop until the scenario is reloaded.
            bool playAfterStop = Kit.Get<Button>(controls, "playButton").interactable;
            // The participant asks for the scenario again; play then restarts it.
            explore.Raise(MultiplayerEvent.REQUEST_SCENARIO_RELOAD, 0);
            RunUntil(() => EchoGuide.scenarioPlaying.CurrentState == ScenarioState.RELOADED);
            controls.StartScenario();
            // Waits for the second STARTED, the one sent after the reload.
            RunUntil(() => explore.Received.Count(e => e.Code == (byte)MultiplayerEvent.STARTED_SCENARIO) == 2);

            Assert.Equal("00:00:01", timer);
            Assert.False(backWhileRunning || playAfterStop);
            Assert.Equal(ScenarioState.STARTED, EchoGuide.scenarioPlaying.CurrentState);
            var told = new[] { MultiplayerEvent.STARTED_SCENARIO, MultiplayerEvent.PAUSED_SCENARIO, MultiplayerEvent.CONTINUED_SCENARIO,
                MultiplayerEvent.STOPPED_SCENARIO, MultiplayerEvent.RELOADED_SCENARIO, MultiplayerEvent.STARTED_SCENARIO };
            // Keeping only the told kinds and comparing the whole sequence checks their order and
            // that none came more often.
            Assert.Equal(told, explore.Received.Select(e => (MultiplayerEvent)e.Code).Where(told.Contains));
        }

        [Fact]
        public void AParticipantsChangeReachesTheScenarioTheTabAndTheOtherParticipants()
        {
            Participant explore = Session(out ScenarioUIManager screen, out _);
            screen.scenarioInfoHolder.ShowScenarioInteractables(true);
            // The tiles must exist and the scenario must be running before the change is sent.
            RunUntil(() => screen.GetComponentsInChildren<InteractableTile>().Length == 2);
            screen.GetComponentInChildren<ScenarioPlayerControls>().StartScenario();
            RunUntil(() => explore.Got(MultiplayerEvent.STARTED_SCENARIO));

            // The participant switches the pump on, as its Explore requests a user value.
            var change = new JObject { ["scenarioInstanceIndex"] = 0, ["ownerActorNumber"] = explore.Actor, ["interactableIdentifier"] = Kit.Pump,
                ["parameterTitle"] = "Aan", ["fieldName"] = "currentValue", ["changeType"] = (int)ChangeType.USER_VALUE, ["value"] = true };
            // The change is sent as a compact JSON string. Aan is the pump's first row, so that
            // row reading True shows the tab took the change.
            explore.Raise(MultiplayerEvent.REQUEST_PARAMETER_UPDATE, change.ToString(Formatting.None));
            RunUntil(() => Value(PumpRows(screen)[0]) == "True");
            // The Guide's synchronizer passes it on to the Explores.
            RunUntil(() => Synchronized(explore).Any(c => (int?)c["ownerActorNumber"] == explore.Actor && (string)c["interactableIdentifier"] == Kit.Pump
                && (string)c["parameterTitle"] == "Aan" && c["value"].Type == JTokenType.Boolean && (bool)c["value"]));

            // The pump's lamp is on in the Guide's scene too.
            Assert.True(Kit.Get<GameObject[]>(Object.FindObjectOfType<ParameterToggleGameObjects>(), "_onGameObjects")[0].activeSelf);
        }
    }
}
