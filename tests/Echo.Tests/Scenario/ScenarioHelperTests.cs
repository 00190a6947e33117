using Echo.Networking;
using Echo.Scenario;
using Echo.Shared.Player;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Echo.Tests.ScenarioRuntime
{
    public class ScenarioHelperTests : Guide.GuideSessionTests
    {
        [Fact]
        public void AfterAnIdleSpellTheInactivityRelationsApplyAndTheNextKeyTheActivityOnes()
        {
            ScenarioPlayer player = PlayWithSynchronizer();
            var content = new GameObject("Inactivity");
            // The object stays inactive while its threshold and relations are set, so the observer
            // has them when it is enabled.
            content.SetActive(false);
            var observer = content.AddComponent<InactivityObserver>();
            Kit.Set(observer, "_inactiveTimeThreshold", 1f);
            // Both sets share the condition that Aan equals false and differ only in the message,
            // so the message shows which set applied.
            Kit.Set(observer, "_inActiveRelations", new[] { WhilePumpIsOff("Pomp wacht") });
            Kit.Set(observer, "_activeRelations", new[] { WhilePumpIsOff("Gereed") });
            content.SetActive(true);
            var message = (StringInstance)player.Setting(Kit.Display, "Melding");
            // A first key press, so the idle time counts from here.
            Press(Keyboard.current.enterKey);

            // The guide, playing alone, leaves the keyboard for two and a half seconds, then presses a key.
            Engine.RunFrames(150);
            Assert.Equal("Pomp wacht", message.currentValue);
            Press(Keyboard.current.enterKey);
            Assert.Equal("Gereed", message.currentValue);
        }

        /// <summary>The reload key reloads a running scenario; a paused one it leaves as it is.</summary>
        [Theory]
        [InlineData(false, ScenarioState.RELOADED)]
        [InlineData(true, ScenarioState.PAUSED)]
        public void TheReloadKeyReloadsARunningScenario(bool paused, ScenarioState expected)
        {
            ScenarioPlayer player = PlayWithSynchronizer();
            var content = new GameObject("Reload");
            InputAction key = Kit.Get<InputAction>(content.AddComponent<ScenarioReloadProvider>(), "_inputAction");
            if (paused)
            {
                player.PauseScenario();
            }

            key.Perform();
            // One frame for the performed action to be handled.
            Engine.Tick();

            Assert.Equal(expected, player.CurrentState);
        }

        [Fact]
        public void TheScenariosPlayerOverridesTakeTheGuidesRigAndGiveItBackWhenTheContentGoes()
        {
            HostAsDemoUser();
            LoadPumpScenario();
            // The rig the guide plays with when alone, and the scenario content's override and walk node.
            var rig = new GameObject("Guide Player", typeof(CharacterController)) { tag = EchoExplore.PLAYER_TAG };
            // The rig stays inactive while the controller is added and its controls are set, so
            // its setup on enabling sees keyboard and mouse.
            rig.SetActive(false);
            SharedFirstPersonDesktopController controller = Kit.Wire(rig.AddComponent<SharedFirstPersonDesktopController>());
            Kit.Set(controller, "_controls", DesktopPlayerControls.KEYBOARD_AND_MOUSE);
            rig.SetActive(true);
            var content = new GameObject("Scenario Content");
            // Likewise, the override's controls are set before it is enabled.
            content.SetActive(false);
            Kit.Set(content.AddComponent<DesktopPlayerControlsOverride>(), "_controls", DesktopPlayerControls.KEYBOARD);
            var node = new GameObject("Walk Node").AddComponent<ScenarioWalkNode>();
            node.transform.SetParent(content.transform, false);
            node.transform.position = new Vector3(2, 0, 3);
            // The node at (2, 0, 3) plus the offset Vector3.up puts the rig at (2, 1, 3).
            Kit.Set(node, "_offset", Vector3.up);
            content.SetActive(true);
            Engine.Tick();

            Synchronize();
            node.MovePlayer();
            Assert.IsType<PlayerKeyboardDriver>(Kit.Get<PlayerInputDriver>(controller, "_inputDriver"));
            Assert.Equal(new Vector3(2, 1, 3), rig.transform.position);

            // Destroy takes effect at the end of the frame, so a tick is needed before the
            // controls are handed back.
            Object.Destroy(content);
            Engine.Tick();
            Assert.IsType<PlayerKeyboardAndMouseDriver>(Kit.Get<PlayerInputDriver>(controller, "_inputDriver"));
        }

        /// <summary>The pump scenario selected, the organisation's interactables loaded and in the scenario's scene.</summary>
        private static void LoadPumpScenario()
        {
            ScenarioScene.BuildSeedInteractables();
            EchoGuide.scenarios.SetSelectedScenario(ScenarioScene.Scenario("Pomp opstarten"));
            EchoGuide.interactables.loadedInteractables = ScenarioScene.Interactables;
        }

        /// <summary>The synchronizer the Guide's network player makes once every player has loaded the scenario's scenes.</summary>
        private static void Synchronize()
        {
            PhotonNetwork.InstantiateRoomObject(PunPrefabs.SCENARIO_SYNCHRONIZER, Vector3.zero, Quaternion.identity);
            Engine.Tick();
        }

        /// <summary>The Guide playing the pump scenario alone: its network player loads it once the synchronizer is ready.</summary>
        private ScenarioPlayer PlayWithSynchronizer()
        {
            HostAsDemoUser();
            LoadPumpScenario();
            Synchronize();
            // Waits however many frames loading takes; the scenario is started only once its
            // values are initialized.
            RunUntil(() => EchoGuide.scenarioPlaying.CurrentState == ScenarioState.INITIALIZED_SCENARIO_VALUES);
            EchoGuide.scenarioPlaying.StartScenario();
            Engine.Tick();
            return EchoGuide.scenarioPlaying;
        }

        private static RawRelationData WhilePumpIsOff(string message) => new RawRelationData
        {
            conditions = new[]
            {
                new RawConditionData
                {
                    parameter = new ParameterInfo(Kit.Pump, "Aan"), dataType = ParameterDataType.BOOLEAN,
                    comparison = ComparisonOperator.EQUALS, value = "false"
                }
            },
            actions = new[] { new RawActionData { parameter = new ParameterInfo(Kit.Display, "Melding"), dataType = ParameterDataType.STRING, newValue = message } }
        };

        private static void Press(UnityEngine.InputSystem.Controls.KeyControl key)
        {
            // Press and release each get a frame of their own, so the key reads as down for one
            // frame before it is released.
            key.Press();
            Engine.Tick();
            key.Release();
            Engine.Tick();
        }
    }
}
