using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using Echo.Scenario.InputProviders;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Echo.Tests.ScenarioRuntime
{
    public class RelationTests : EngineTests
    {
        [Fact]
        public void TheGuideRunsTheRelationOfAParticipantsChangeAndPausesAndStops()
        {
            StartApp("guide");
            ScenarioPlayer player = ScenarioScene.Play(ScenarioScene.Scenario("Pomp opstarten"));
            var changes = new List<JObject>();
            player.LoadedInstances[0].Changed += change => changes.Add((JObject)change.DeepClone());
            Engine.Tick();

            // A participant switches the pump on: its speed rises to 1500 in five seconds, the display says so.
            player.RequestScenarioChanges(ScenarioScene.UserValue(Kit.Pump, "Aan", true));
            // 150 frames are two and a half seconds: 1500 × 2.5 / 5 = 750.
            Engine.RunFrames(150);
            ParameterInstance speed = player.Setting(Kit.Pump, "Toerental");
            Assert.InRange(speed.Float(), 740f, 760f);
            Assert.Equal("Pomp draait", ((StringInstance)player.Setting(Kit.Display, "Melding")).currentValue);
            JObject action = changes.First(c => (int)c["changeType"] == (int)ChangeType.CONDITION_ACTION);
            // The action carries the participant's actor number, which is 2 by UserValue's
            // default, and the relation's end value.
            Assert.Equal(("Toerental", 2, 1500f), ((string)action["parameterTitle"], (int)action["ownerActorNumber"], (float)action["value"]["newEndValue"]));

            player.PauseScenario();
            float paused = speed.Float();
            // While paused, 60 frames leave the speed exactly where it was.
            Engine.RunFrames(60);
            Assert.Equal((ScenarioState.PAUSED, paused), (player.CurrentState, speed.Float()));

            player.ContinueScenario();
            // This is half a second more of the rise: 750 + 300 × 0.5 = 900, and stopping then
            // holds that value.
            Engine.RunFrames(30);
            player.StopScenario();
            Engine.RunFrames(60);
            Assert.Equal(ScenarioState.STOPPED, player.CurrentState);
            Assert.InRange(speed.Float(), 890f, 910f);
        }

        [Fact]
        public void ARelationThatTurnsFalseFallsBackToTheDefault()
        {
            StartApp("guide");
            ScenarioPlayer player = ScenarioScene.Play(ScenarioScene.Scenario("Pomp opstarten", updatesDefault: false));
            ParameterInstance speed = player.Setting(Kit.Pump, "Toerental");
            Engine.Tick();
            player.RequestScenarioChanges(ScenarioScene.UserValue(Kit.Pump, "Aan", true));
            // 310 frames are past the five seconds, so the rise has ended at 1500. With
            // updatesDefault false the default is not moved to 1500, so switching off has
            // something else to fall back to.
            Engine.RunFrames(310);
            Assert.Equal(1500f, speed.Float());

            // Switched off: back to 0 in the one second the action's fallback takes, the display at once.
            player.RequestScenarioChanges(ScenarioScene.UserValue(Kit.Pump, "Aan", false));
            // 31 frames are about half of the one-second fallback: 1500 × (1 − 31/60) ≈ 725.
            Engine.RunFrames(31);
            Assert.InRange(speed.Float(), 700f, 800f);
            Assert.Equal("Gereed", ((StringInstance)player.Setting(Kit.Display, "Melding")).currentValue);
            // That makes 71 frames in all, past the fallback's 60.
            Engine.RunFrames(40);
            Assert.Equal(0f, speed.Float());
        }

        /// <summary>The seed's settings stand at: Aan true, Stand 2, Toerental 1500, Open 0.5, Druk 4, Melding "Gereed".</summary>
        [Theory]
        [InlineData("{conditional:'and',conditions:[['Aan','equals',true],['Stand','greater_than_or_equal_to',1]]}", true)]
        [InlineData("{conditional:'and',conditions:[['Aan','equals',true],['Stand','greater_than',2]]}", false)]
        [InlineData("{conditional:'or',conditions:[['Open','equals',1.0],['Druk','greater_than',3.0]]}", true)]
        [InlineData("{conditional:'or',conditions:[['Open','less_than',0.5],['Melding','not_equals','Gereed']]}", false)]
        [InlineData("{conditional:'and',conditions:[['Aan','equals',true],{conditional:'or',conditions:[['Druk','less_than',2.0],['Melding','equals','Gereed']]}]}", true)]
        [InlineData("[['Toerental','less_than_or_equal_to',1500.0],['Open','not_equals',0.0]]", true)]
        [InlineData("[['Onbekend','equals',true]]", false)]
        public void ARelationHoldsWhenItsConditionTreeHolds(string tree, bool holds)
        {
            // Every setting is set here, so the outcomes below rest on these values alone.
            List<InteractableInstance> scene = ScenarioScene.BuildSeedInteractables().Select(InteractableInstance.FromComponent).ToList();
            ((BooleanInstance)scene.Setting(Kit.Pump, "Aan")).currentValue = true;
            ((IntegerInstance)scene.Setting(Kit.Pump, "Stand")).currentValue = 2;
            ((FloatInstance)scene.Setting(Kit.Pump, "Toerental")).currentValue = 1500;
            ((FloatInstance)scene.Setting(Kit.Valve, "Open")).currentValue = 0.5f;
            ((FloatInstance)scene.Setting(Kit.Valve, "Druk")).currentValue = 4;
            ((StringInstance)scene.Setting(Kit.Display, "Melding")).currentValue = "Gereed";

            // Worked outcomes: Stand 2 is not greater than 2, and Open 0.5 is not less than 0.5.
            // In the nested group, Melding equals "Gereed" carries the OR even though Druk 4 is
            // not below 2.
            var relation = new RelationData { conditions = Conditions(JToken.Parse(tree), scene) };

            Assert.Equal(holds, RelationUtility.EvaluateCondition(relation, scene));
        }

        /// <summary>Writes each [setting, comparison, value] leaf out as a condition on the interactable holding the setting.</summary>
        private static JToken Conditions(JToken tree, List<InteractableInstance> scene)
        {
            // A group keeps its conditional and has its own conditions rewritten in place. A bare
            // array, as at the top of the last two cases, is a list of leaves and groups.
            if (tree is JObject group)
            {
                group["conditions"] = Conditions(group["conditions"], scene);
                return group;
            }

            // A setting that no interactable holds gets a null interactableIdentifier, as Onbekend
            // does, and that relation does not hold.
            return new JArray(tree.Select(leaf => leaf is JArray condition
                ? new JObject
                {
                    ["interactableIdentifier"] = scene.FirstOrDefault(i => i.GetParameter((string)condition[0]) != null)?.InteractableIdentifier,
                    ["parameterTitle"] = condition[0], ["comparison"] = condition[1], ["fieldValue"] = condition[2]
                }
                : Conditions(leaf, scene)));
        }

        [Fact]
        public void HoldingAButtonRunsItsActionOnTheParticipantsSideAndReleasingCancelsIt()
        {
            InteractableComponent pump = Kit.Interactable(Kit.Pump, "Pomp", ("Knop", typeof(ParameterDeviceButton)));
            InteractableComponent valve = Kit.Interactable(Kit.Valve, "Klep", ("Druk", typeof(ParameterComponentComposite<FloatInstance>)));
            // While the button is held the pressure rises to 8 at 2 a second; let go, it falls back in a second.
            var relation = new RelationData
            {
                conditions = JArray.FromObject(new[] { new { interactableIdentifier = Kit.Pump, parameterTitle = "Knop", comparison = "equals", fieldValue = "Held" } }),
                actions = new List<ConditionActionData> { ScenarioScene.Action(Kit.Valve, "Druk", new JValue(8f), 0, speed: 2) }
            };
            // explore[0] is the pump and explore[1] is the valve, in the order the components are
            // passed.
            var explore = ScenarioScene.Explore(2, new[] { relation }, pump, valve);
            // The pressure starts at 1, default and start alike. The six frames that follow let
            // that settle before the button is touched.
            explore[1].Started("Druk", new JValue(1f));
            explore.Run(0.1f);
            InputAction button = Kit.Get<InputAction>(Kit.Get<DeviceButtonInputProvider>(pump.ParameterComponents[0], "_inputProvider"), "_inputAction");

            button.Perform();
            // Held for a second at 2 a second: 1 + 2 = 3.
            explore.Run(1);
            Assert.InRange(explore.Setting(Kit.Valve, "Druk").Float(), 2.9f, 3.1f);

            button.Cancel();
            // Once released, the fallback's one second back to 1 is half done: 3 − 2 × 0.5 = 2.
            explore.Run(0.5f);
            Assert.InRange(explore.Setting(Kit.Valve, "Druk").Float(), 1.9f, 2.1f);
            // 1.1 seconds have passed since the release, which is past the fallback's one.
            explore.Run(0.6f);
            Assert.Equal(1f, explore.Setting(Kit.Valve, "Druk").Float());
        }
    }
}
