using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Player;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests.Explore
{
    /// <summary>Moving around, avatars and the microphone settings.</summary>
    public class PlayerTests : ExploreTests
    {
        /// <summary>The desktop participant in the guide's session, once its own avatar has arrived.</summary>
        private DesktopPlayerController JoinAsDesktopPlayer()
        {
            JoinSession();
            var player = Object.FindObjectOfType<DesktopPlayerController>();
            // The own avatar arrives over the network after the join, and Proxy stays null until
            // then.
            RunUntil(() => player.Proxy != null);
            return player;
        }

        private static PlayerInputControlOptions Options(DesktopPlayerController player) => Kit.Get<PlayerInputControlOptions>(player, "_options");

        [Fact]
        public void MoveKeysWalkTheParticipantAndTheAvatarFollows()
        {
            DesktopPlayerController player = JoinAsDesktopPlayer();
            InputAction move = Options(player).moveAction.action;

            move.Perform(new Vector2(0f, 1f));
            // The move is held for these frames, then released.
            Engine.RunFrames(61);
            move.Cancel();
            // The frames after the release let the networked avatar catch up, and the check below
            // allows it to trail a little.
            Engine.RunFrames(60);

            // One second at the walking speed of 1.5.
            Assert.InRange(player.transform.position.z, 1.4f, 1.6f);
            Assert.InRange(player.Proxy.Transform.position.z, 1.3f, 1.6f);
        }

        /// <summary>
        /// With keyboard and mouse the side key sidesteps. With the keyboard alone it walks and
        /// turns to about 90 degrees. With no controls it does nothing.
        /// </summary>
        [Theory]
        [InlineData(DesktopPlayerControls.KEYBOARD_AND_MOUSE, true, 0f)]
        [InlineData(DesktopPlayerControls.KEYBOARD, true, 90f)]
        [InlineData(DesktopPlayerControls.NONE, false, 0f)]
        public void EachControlSchemeTakesTheSideKeyItsWay(DesktopPlayerControls controls, bool moves, float turn)
        {
            DesktopPlayerController player = JoinAsDesktopPlayer();
            player.OverrideDesktopControls(controls);

            Options(player).moveAction.action.Perform(new Vector2(1f, 0f));
            Engine.RunFrames(61);

            // 0.5 separates a real walk from standing still.
            Assert.Equal(moves, player.transform.position.magnitude > 0.5f);
            Assert.InRange(player.transform.eulerAngles.y, turn - 5f, turn + 5f);
        }

        [Fact]
        public void MenuKeyOpensTheMenuFreesTheCursorAndHoldsThePlayer()
        {
            DesktopPlayerController player = JoinAsDesktopPlayer();
            var menu = Kit.Get<Popup>(player, "_menuPopup");
            InputAction menuKey = Options(player).menuAction.action;

            // The menu opens before the move is pressed, so the walk must not happen, and the
            // player is still at z 0.
            menuKey.Perform();
            Options(player).moveAction.action.Perform(new Vector2(0f, 1f));
            Engine.RunFrames(30);
            bool opened = menu.IsOpened;
            CursorLockMode cursorInMenu = Cursor.lockState;
            float walked = player.transform.position.z;
            menuKey.Perform();
            // One tick for the second press to close the menu and lock the cursor again.
            Engine.Tick();

            Assert.True(opened);
            Assert.Equal(CursorLockMode.None, cursorInMenu);
            Assert.Equal(0f, walked);
            Assert.False(menu.IsOpened);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void InVRTheAvatarTakesTheHeadsetAndHandPoses()
        {
            StartExplore();
            // What EchoExplore switches to for the program's "-vr" argument (the XR start then finds no device).
            var rigs = Kit.Get<GameObject[]>(Object.FindObjectOfType<EchoExplore>(), "exploreModeObjects");
            // The desktop rig is turned off and the VR rig on before joining, so the VR player is
            // the one whose avatar is made.
            rigs[0].SetActive(false);
            rigs[1].SetActive(true);
            JoinStartedSession();
            var player = rigs[1].GetComponent<VRPlayerController>();
            RunUntil(() => player.Proxy != null);

            // The poses the headset and controllers give the rig.
            Kit.Get<Transform>(player, "_mainCamera").position = new Vector3(0f, 1.7f, 0.5f);
            Kit.Get<Transform>(player, "_leftHand").position = new Vector3(-0.3f, 1.2f, 0.6f);
            Engine.Tick();

            Assert.Equal(new Vector3(0f, 1.7f, 0.5f), player.Proxy.Head.position);
            Assert.Equal(new Vector3(-0.3f, 1.2f, 0.6f), player.Proxy.LeftHand.position);
        }

        [Fact]
        public void AViewpointTakesTheDesktopParticipantThere()
        {
            StartExplore();
            var viewpoint = new GameObject("Viewpoint");
            viewpoint.transform.position = new Vector3(4f, 0f, 2f);
            var teleport = viewpoint.AddComponent<XRTeleportViaUI>();
            // One tick lets the teleport component start before it is used.
            Engine.Tick();

            teleport.Teleport();

            Assert.Equal(new Vector3(4f, 0f, 2f), Object.FindObjectOfType<DesktopPlayerController>().transform.position);
        }

        [Fact]
        public void AnotherParticipantsAvatarShowsAndIndividualPlayHidesIt()
        {
            DesktopPlayerController player = JoinAsDesktopPlayer();
            GuideStandIn other = new GuideStandIn().Join();
            int viewId = other.Instantiate(PunPrefabs.PLAYER_PROXY, false);
            // PUN's instantiation alone is not enough here; the app's own event names the new
            // avatar's view id.
            other.Raise(MultiplayerEvent.INSTANTIATION, viewId);
            // A parent means the avatar has been placed under "Players".
            RunUntil(() => PhotonView.Find(viewId)?.transform.parent != null);
            var theirs = PhotonView.Find(viewId).GetComponent<PlayerProxyBehaviour>();
            bool shown = theirs.Rendered;

            // The Guide's player property switches the session to individual play, which hides the
            // others' avatars.
            Guide.Client.LocalPlayer.SetCustomProperties(new Hashtable { { "ScenarioPlayMode", ScenarioPlayMode.INDIVIDUAL } });
            RunUntil(() => !theirs.Rendered);

            Assert.True(shown);
            Assert.Equal("Players", theirs.transform.parent.name);
            Assert.False(theirs.Synchronized);
            // The own avatar is never drawn for oneself.
            Assert.False(((PlayerProxyBehaviour)player.Proxy).Rendered);
        }

        [Fact]
        public void ChosenMicrophoneAndSensitivityAreKeptForTheNextStart()
        {
            StartExplore();
            var settings = Kit.Add<MainMenuSettings>(null);
            Engine.Tick();
            var devices = Kit.Get<TMP_Dropdown>(settings, "deviceDropdown");
            // A Photon microphone is chosen so the recorder's microphone type can be checked after
            // the restart.
            devices.value = devices.options.FindIndex(option => option.text == "[Photon] [Default]");
            Kit.Get<Slider>(settings, "microphoneSensitivitySlider").value = 0.25f;

            // A second start; only the saved preferences carry the choices over.
            StartApp("explore");
            settings = Kit.Add<MainMenuSettings>(null);
            Engine.Tick();

            devices = Kit.Get<TMP_Dropdown>(settings, "deviceDropdown");
            Assert.Equal("[Photon] [Default]", devices.options[devices.value].text);
            // Three decimals, as the slider value comes back through a stored float.
            Assert.Equal(0.25f, Kit.Get<Slider>(settings, "microphoneSensitivitySlider").value, 3);
            Assert.Equal(Recorder.MicType.Photon, EchoExplore.voice.LocalRecorder.MicrophoneType);
        }
    }
}
