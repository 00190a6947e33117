/*
 * Tests the guide app's spectating: focusing a participant's view, focus moving on as participants
 * leave, where the overwatch camera stands, how far dragging turns it, and showing and muting who
 * speaks. Host and Join come from the session base. Each joined participant has its own Actor
 * number and takes the next view in the grid, in join order. Grid is the spectating system's view
 * grid, and Selected reads whether a view's selection marker is active.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Voice.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests.Guide
{
    public class SpectatingTests : GuideSessionTests
    {
        private static SpectatorViewGrid Grid => EchoGuide.spectating.ViewGrid;

        private static bool Selected(SpectatorView view) => Kit.Get<GameObject>(view, "selectedView").activeSelf;

        [Fact]
        public void TheGuideWatchesTheParticipantItFocuses()
        {
            Host();
            Participant first = Join();
            Participant second = Join();
            second.SpawnProxy();
            // Waits until the second participant's spectator client hangs under its head, so its
            // camera is in place before the view is focused.
            RunUntil(() => EchoGuide.spectating.GetSpectatorClient(second.Actor).transform.parent.name == "Head");

            // View 1 belongs to the second participant.
            Grid.GetViewAt(1).OnSelect();

            Assert.Equal(second.Actor, EchoGuide.spectating.FocusedClientNr);
            Assert.Equal((false, true), (Selected(Grid.GetViewAt(0)), Selected(Grid.GetViewAt(1))));
            // The large view shows what the focused participant's spectator camera sees.
            SpectatorView maximized = Kit.Get<SpectatorView>(Grid, "maximizedSpectatorView");
            // ViewNumber counts from one, so view 1 in the grid shows as number 2.
            Assert.Equal(2, maximized.ViewNumber);
            Assert.Same(EchoGuide.spectating.GetSpectatorClient(second.Actor).SpectatorCamera.targetTexture, maximized.playerCameraTexture.texture);
            // The camera toggle can be used while someone is focused; the next test sees it locked
            // once nobody is left.
            Assert.True(EchoGuide.spectating.GetComponentInChildren<Toggle>().interactable);
        }

        [Fact]
        public void WhenTheFocusedParticipantLeavesTheFocusMovesOn()
        {
            Host();
            Participant first = Join();
            Participant second = Join();
            int firstActor = first.Actor;
            Grid.GetViewAt(1).OnSelect();

            second.Leave();
            // The test waits for each departure until that participant's view clears, and reads
            // the focus in between.
            RunUntil(() => Grid.GetViewAt(1).IsCleared);
            int afterSecond = EchoGuide.spectating.FocusedClientNr;
            first.Leave();
            RunUntil(() => Grid.GetViewAt(0).IsCleared);

            Assert.Equal(firstActor, afterSecond);
            Assert.Equal(SpectatorSystem.NO_FOCUSED_CLIENT, EchoGuide.spectating.FocusedClientNr);
            // With nobody left to watch, the overwatch camera is forced back.
            Toggle cameraToggle = EchoGuide.spectating.GetComponentInChildren<Toggle>();
            Assert.True(cameraToggle.isOn && !cameraToggle.interactable);
        }

        [Fact]
        public void TheOverwatchCameraStandsWhereTheScenarioPutsIt()
        {
            Session(out _, out _);

            // The scenario's "0.7,1.8,-0.8,270" wins over its model's spot.
            Transform overwatch = EchoGuide.spectating.transform.Find("Overwatch");
            Assert.Equal(new Vector3(0.7f, 1.8f, -0.8f), overwatch.position);
            Assert.Equal(270f, overwatch.eulerAngles.y, 3);
        }

        /// <summary>
        /// In the first case the drag stays within bounds and gives pitch 10 and yaw 5. In the
        /// second, the huge deltas stop at the bounds: 60 pitch and 90 yaw.
        /// </summary>
        [Theory]
        [InlineData(50, 50, 10, 5)]
        [InlineData(5000, -5000, 60, 90)]
        public void DraggingTurnsTheOverwatchCameraWithinItsBounds(float x, float y, float pitch, float yaw)
        {
            StartApp("guide");
            Transform camera = EchoGuide.spectating.GetComponentInChildren<Camera>().transform;
            // The overwatch gets the spectating camera's transform, so the drag below turns that
            // camera.
            SpectatorOverwatch overwatch = Ui<SpectatorOverwatch>(null, o => Kit.Set(o, "cameraTransform", camera));
            overwatch.gameObject.SetActive(true);
            Engine.Tick();

            overwatch.OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(x, y) });

            Assert.Equal(pitch, camera.localEulerAngles.x, 3);
            Assert.Equal(yaw, camera.localEulerAngles.y, 3);
        }

        [Fact]
        public void TheGuideSeesWhoSpeaksAndMutesThem()
        {
            Host();
            RunUntil(() => EchoGuide.voice.Status == VoiceChatStatus.CONNECTED);
            // The Guide's voice chat toggle switches the voices on.
            EchoGuide.voice.DisableVoiceChat(false);
            Participant explore = Join();
            SpectatorView view = Grid.GetViewAt(0);
            // Plain inactive objects take the place of the view's speaking and muted markers, so
            // their activeSelf shows what the view switched on.
            GameObject speaking = new GameObject("Speaking"), muted = new GameObject("Muted");
            speaking.SetActive(false);
            muted.SetActive(false);
            Kit.Set(view, "voiceActivity", speaking);
            Kit.Set(view, "voiceMute", muted);
            Recorder microphone = explore.Voice(out UnityVoiceClient voice);

            microphone.SimulateSpeaking(true);
            RunUntil(() => speaking.activeSelf);
            view.TogglePlayerVoice(true);
            // Muting shows up in the voice room's MutedVoices property, which must list the
            // participant's Actor number.
            RunUntil(() => voice.Client.CurrentRoom.CustomProperties["MutedVoices"] is int[] ids && ids.Contains(explore.Actor));

            // The muted marker replaces the speaking one.
            Assert.True(muted.activeSelf && !speaking.activeSelf);
            // The voice room is named after the session; once it is up, Explores are told voice is ready.
            Assert.Equal(PhotonNetwork.CurrentRoom.CustomProperties["SessionId"], voice.Client.CurrentRoom.Name);
            Assert.True((bool)PhotonNetwork.CurrentRoom.CustomProperties["VoiceChatReady"]);
            // Switching the voices off again reaches the voice the Guide already hears.
            EchoGuide.voice.DisableVoiceChat(true);
            RunUntil(() => Kit.Get<List<Voice>>(EchoGuide.voice, "_voices").All(v => v.IsDisabled));
        }
    }
}
