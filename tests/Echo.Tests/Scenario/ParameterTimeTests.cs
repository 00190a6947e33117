using Echo.Scenario;
using Echo.Scenario.Constraints;
using Echo.Scenario.InputProviders;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Echo.Tests.ScenarioRuntime
{
    public class ParameterTimeTests : EngineTests
    {
        [Fact]
        public void TheScenarioRaisesAValueOverItsDurationAfterItsDelay()
        {
            StartApp("guide");
            // The draft: the valve's pressure from 1 to 4 in ten seconds, after two.
            ScenarioPlayer player = ScenarioScene.Play(ScenarioScene.Scenario("Klep afstellen"));
            var pressure = (FloatInstance)player.Setting(Kit.Valve, "Druk");

            // At 60 frames a second, 118 frames fall just short of the two-second delay, so the
            // pressure still stands at its start.
            Engine.RunFrames(118);
            Assert.Equal(1f, pressure.currentValue);
            // Seven seconds in all, which is five of the ten seconds' rise: 1 + 3 × 0.5 = 2.5.
            Engine.RunFrames(302);
            Assert.InRange(pressure.currentValue, 2.45f, 2.55f);
            // Thirteen seconds in all, past the twelfth when the rise ends. The default follows
            // because Scenario leaves updatesDefault true.
            Engine.RunFrames(360);
            Assert.Equal(4f, pressure.currentValue);
            Assert.Equal(4f, pressure.defaultValue);
        }

        /// <summary>A whole number steps as the rounded interpolation: 0 to 3 in three seconds, 1 after two thirds of a second.</summary>
        [Fact]
        public void AWholeNumberStepsThroughItsRoundedValues()
        {
            StartApp("guide");
            ScenarioData scenario = ScenarioScene.Scenario("Pomp opstarten");
            JObject stand = scenario.scenarioContent.interactables[0].interactableContent.parameters[2].fields;
            stand["startValue"] = 0;
            stand["endValue"] = 3;
            stand["duration"] = 3.0;
            ScenarioPlayer player = ScenarioScene.Play(scenario);

            // 40 frames are two thirds of a second: 3 × 0.667 / 3 ≈ 0.67, which rounds to 1.
            Engine.RunFrames(40);

            Assert.Equal(1, ((IntegerInstance)player.Setting(Kit.Pump, "Stand")).currentValue);
        }

        /// <summary>Speed-based, the pump's 1500 at 500 a second takes three seconds instead of the set five.</summary>
        [Theory]
        [InlineData(ParameterProgressType.DURATION_BASED, 450f)]
        [InlineData(ParameterProgressType.SPEED_BASED, 750f)]
        public void AnActionTakesItsDurationOrItsDistanceAtItsSpeed(ParameterProgressType progress, float afterOneAndAHalfSecond)
        {
            StartApp("guide");
            ScenarioData scenario = ScenarioScene.Scenario("Pomp opstarten");
            ConditionActionData speed = scenario.scenarioContent.relations[0].actions[0];
            speed.progressType = (int)progress;
            speed.speed = 500;
            scenario.scenarioContent.relations[0].actions[0] = speed;
            ScenarioPlayer player = ScenarioScene.Play(scenario);
            Engine.Tick();

            player.RequestScenarioChanges(ScenarioScene.UserValue(Kit.Pump, "Aan", true));
            // 90 frames are a second and a half: 1500 / 5 × 1.5 = 450 by duration, and 500 × 1.5 =
            // 750 by speed.
            Engine.RunFrames(90);

            Assert.InRange(player.Setting(Kit.Pump, "Toerental").Float(), afterOneAndAHalfSecond - 10, afterOneAndAHalfSecond + 10);
        }

        [Fact]
        public void ACollisionHoldsTheValueWhereItWasUntilItEnds()
        {
            InteractableComponent valve = Kit.Interactable(Kit.Valve, "Klep", ("Open", typeof(ParameterComponentComposite<FloatInstance>)));
            var sensor = new GameObject("Sensor").AddComponent<RigidbodyCollisionStateProvider>();
            // The valve stays inactive while the constraint is added and its providers are set.
            // Its Awake and OnEnable then run on activation, with the providers already in place.
            valve.gameObject.SetActive(false);
            Kit.Set(valve.ParameterComponents[0].gameObject.AddComponent<CollisionConstraint>(), "_stateProviders", new CollisionStateProvider[] { sensor });
            valve.gameObject.SetActive(true);
            var explore = ScenarioScene.Explore(2, new RelationData[0], valve);
            ParameterInstance open = explore.Setting(Kit.Valve, "Open");
            var participant = new GameObject("Participant").AddComponent<CharacterController>();

            // The guide has the valve opened in two seconds; half way a participant stands in its way.
            explore[0].OnParameterUpdateReceivedForExplore(
                ScenarioScene.ActionChange(ChangeType.CONDITION_ACTION, ScenarioScene.Action(Kit.Valve, "Open", new JValue(1f), 2)));
            // One second of the two: the valve is half open when the participant enters.
            explore.Run(1);
            sensor.gameObject.SendMessage("OnTriggerEnter", participant);
            explore.Run(0.5f);
            Assert.InRange(open.Float(), 0.45f, 0.55f);
            Assert.True(open.IsConstrained);

            sensor.gameObject.SendMessage("OnTriggerExit", participant);
            // 2.1 seconds have passed since the action started, more than its two, so once the
            // collision ends it stands at its end value.
            explore.Run(0.6f);
            Assert.Equal(1f, open.Float());
        }
    }
}
