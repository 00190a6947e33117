using System;
using Echo.Networking;
using Newtonsoft.Json;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace Echo.Tests.Explore
{
    /// <summary>Following the guide's session and leaving it.</summary>
    public class SessionFlowTests : ExploreTests
    {
        /// <summary>
        /// Kept as a field so Dispose can remove this same handler. Removing it when it was never
        /// added does nothing.
        /// </summary>
        private readonly Action<Scene, LoadSceneMode> _preScene = (scene, mode) =>
        {
            // The pre-scene holds the content scene loader.
            if (scene.name == EchoExplore.PRE_SCENE_NAME)
            {
                var loader = new GameObject("Content Scene Loader");
                SceneManager.MoveGameObjectToScene(loader, scene);
                loader.AddComponent<ContentSceneLoader>();
            }
        };

        private ExploreStatusUI _status;
        private ExploreMenuManager _menu;

        private string PopupTitle => Kit.Get<TMP_Text>(_menu.defaultPopup, "titleText").text;

        private void JoinWithStatusScreen()
        {
            JoinSession();
            _status = Screen<ExploreStatusUI>(out _menu);
            // Activating the menu wakes the screen built under it.
            _menu.gameObject.SetActive(true);
        }

        [Fact]
        public void ThePreparedScenarioIsIntroducedLoadedAndReportedToTheGuide()
        {
            // Subscribed before the join, so the pre-scene gets its loader whenever it loads.
            SceneManager.sceneLoaded += _preScene;
            JoinWithStatusScreen();
            var info = new ScenarioLoadInfo { scenarioTitle = "Pomp opstarten", scenarioIntroText = "Zet de pomp aan.", modelIdentifier = GuideStandIn.Model };

            Guide.Raise(MultiplayerEvent.PREPARE_SCENARIO, JsonConvert.SerializeObject(info));
            RunUntil(() => EchoExplore.CurrentState == ExploreState.PREPARED_SCENARIO);
            string introduction = Kit.Get<TMP_Text>(_menu.introductionPopup, "introductionPopupTitle").text;
            // The guide hears of it once the introduction has been shown for its time.
            RunUntil(() => Guide.Got(MultiplayerEvent.EXPLORE_COMPLETED_SCENARIO_DOWNLOAD_PROCESS), 20);
            Guide.Raise(MultiplayerEvent.START_SCENARIO_SCENE_LOAD);
            // Loading the model's scenes takes the longest of the steps.
            RunUntil(() => Guide.Got(MultiplayerEvent.EXPLORE_LOADED_SCENARIO), 30);
            string loaded = Kit.Get<TMP_Text>(_status, "statusTitle").text;
            Guide.Raise(MultiplayerEvent.RETURN_TO_LOBBY);
            RunUntil(() => Guide.Got(MultiplayerEvent.EXPLORE_LOADDED_LOBBY));

            Assert.Equal("Pomp opstarten", introduction);
            Assert.Equal("statusScenarioLoadedTitle", loaded);
            // Back in the lobby with the guide, the scenario's scenes gone.
            Assert.Equal(ExploreState.WAITING_FOR_SCENARIO, EchoExplore.CurrentState);
            // The model's scene is the model identifier with "_model".
            Assert.False(SceneManager.GetSceneByName(GuideStandIn.Model + "_model").isLoaded);
            Assert.True(SceneManager.GetSceneByName(EchoApp.DEFAULT_LOBBY_SCENE_NAME).isLoaded);
        }

        [Theory]
        [InlineData(MultiplayerEvent.STARTED_SCENARIO, ExploreState.PLAYING_SCENARIO, "statusScenarioStartTitle")]
        [InlineData(MultiplayerEvent.PAUSED_SCENARIO, ExploreState.PAUSED_SCENARIO, "statusScenarioPauseTitle")]
        [InlineData(MultiplayerEvent.CONTINUED_SCENARIO, ExploreState.PLAYING_SCENARIO, "statusScenarioContinueTitle")]
        [InlineData(MultiplayerEvent.STOPPED_SCENARIO, ExploreState.STOPPED_SCENARIO, "statusScenarioStopTitle")]
        public void TheGuidesScenarioControlsShowTheirStatus(MultiplayerEvent control, ExploreState state, string title)
        {
            JoinWithStatusScreen();

            Guide.Raise(control);
            RunUntil(() => EchoExplore.CurrentState == state);

            Assert.Equal(title, Kit.Get<TMP_Text>(_status, "statusTitle").text);
        }

        [Fact]
        public void BackConfirmedLeavesTheSession()
        {
            JoinWithStatusScreen();
            // The scene's leave event ends the connection with the guide.
            Kit.Get<UnityEvent>(_status, "onLeaveSession").AddListener(EchoExplore.multiplayer.EndConnectionWithGuide);
            bool left = false;
            Kit.Get<UnityEvent>(_status, "onLeftRoom").AddListener(() => left = true);

            _menu.Back();
            // Read before Confirm closes the popup.
            string question = PopupTitle;
            _menu.defaultPopup.Confirm();
            // The Guide counts only itself once Explore has left.
            RunUntil(() => left && Guide.Players == 1);

            Assert.Equal("statusPopupLeaveSessionTitle", question);
            Assert.Equal(ExploreState.WAITING_FOR_CONNECTION_WITH_GUIDE, EchoExplore.CurrentState);
        }

        [Fact]
        public void TheGuideLeavingIsToldAndThePlayerIsReset()
        {
            JoinWithStatusScreen();
            bool told = false;
            Kit.Get<UnityEvent>(_status, "onGuideLeftRoom").AddListener(() => told = true);
            var player = UnityEngine.Object.FindObjectOfType<DesktopPlayerController>();
            RunUntil(() => player.Proxy != null);
            player.transform.position = new Vector3(2f, 0f, 3f);

            // Leaving without becoming inactive, so the Guide is gone from the room for good.
            Guide.Client.OpLeaveRoom(false);
            RunUntil(() => _menu.defaultPopup.IsOpened && !PhotonNetwork.InRoom);
            _menu.defaultPopup.Confirm();

            Assert.True(told);
            Assert.Equal("statusPopupConnectionTitle", PopupTitle);
            Assert.Equal(Vector3.zero, player.transform.position);
            // The avatar is removed after the room is left, so this waits for it rather than
            // checking once.
            RunUntil(() => UnityEngine.Object.FindObjectOfType<PlayerProxyBehaviour>() == null);
        }

        public override void Dispose()
        {
            // Without this, scene loads in later tests would keep adding loaders.
            SceneManager.sceneLoaded -= _preScene;
            base.Dispose();
        }
    }
}
