using System;
using System.Reflection;
using System.Text;
using Echo.Networking;
using Echo.Scenario;
using Echo.Scenario.OutputProviders;
using Echo.Tests.Explore;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class ExploreSynchronizerTests : EngineTests
    {
        /// <summary>
        /// The guide's client hosts the session's room (no properties); the participant joins it and gets the scenario
        /// synchronizer the guide instantiates in the room (a data provider, as its prefab is tagged), whose explore side starts.
        /// </summary>
        private static ExploreScenarioSynchronizer JoinTheGuidesScenario(out GuideStandIn guide)
        {
            guide = new GuideStandIn().Host(new Hashtable());
            EchoExplore.multiplayer.ConnectToCloudServer();
            RunUntil(() => PhotonNetwork.InLobby);
            PhotonNetwork.JoinRoom(GuideStandIn.ROOM);
            RunUntil(() => PhotonNetwork.InRoom);
            ScenarioSynchronizer synchronizer = Kit.Add<ScenarioSynchronizer>(null);
            synchronizer.gameObject.tag = "Provider";
            Engine.Tick();
            return synchronizer.GetComponent<ExploreScenarioSynchronizer>();
        }

        [Fact]
        public void ANewScenarioUsesOnlyItsOwnInteractables()
        {
            _ = Server;
            StartApp("explore");
            Kit.Interactable<ParameterFillImage>(Kit.Valve, "Open");
            Kit.Interactable<ParameterFillImage>(Kit.Pump, "Toerental");
            ExploreScenarioSynchronizer explore = JoinTheGuidesScenario(out GuideStandIn guide);

            // Two scenarios in a row, as EchoNetwork.RaiseInitializationEventForGroupPlayMode sends them.
            foreach (string interactable in new[] { Kit.Valve, Kit.Pump })
            {
                guide.Raise(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { interactable }, 0 });
                RunUntil(() => explore.GetParameter(interactable, interactable == Kit.Valve ? "Open" : "Toerental") != null);
            }

            Assert.Null(explore.GetParameter(Kit.Valve, "Open"));
        }

        /// <summary>
        /// A display whose override entry holds (the pump's speed is 0) shows the override's setting once the scenario is
        /// evaluated, and only when its override flag is on.
        /// </summary>
        [Theory]
        [InlineData(true, "Reserve")]
        [InlineData(false, "Toerental")]
        public void AnOutputFollowsItsOverrideOnlyWhenOverridesAreOn(bool useOverride, string shown)
        {
            _ = Server;
            StartApp("explore");
            InteractableComponent pump = Kit.Interactable(Kit.Pump, "Pomp",
                ("Toerental", typeof(ParameterComponentComposite<FloatInstance>)), ("Reserve", typeof(ParameterComponentComposite<FloatInstance>)));
            var display = Kit.Add<FloatTextMeshOutputProvider>(pump, active: false);
            Kit.Set(display, "_parameter", pump.ParameterComponents[0]);
            Kit.Set(display, "_useOverride", useOverride);
            Type entryType = typeof(ParameterOutputProvider<>).GetNestedType("OverrideData", BindingFlags.NonPublic).MakeGenericType(typeof(FloatInstance));
            object entry = Activator.CreateInstance(entryType);
            entryType.GetField("condition").SetValue(entry, new RawConditionData
            {
                parameter = new Echo.Scenario.ParameterInfo(Kit.Pump, "Toerental"), dataType = ParameterDataType.FLOAT, comparison = ComparisonOperator.EQUALS, value = "0"
            });
            entryType.GetField("component").SetValue(entry, pump.ParameterComponents[1]);
            Array entries = Array.CreateInstance(entryType, 1);
            entries.SetValue(entry, 0);
            Kit.Set(display, "_overrideData", entries);
            display.gameObject.SetActive(true);
            ExploreScenarioSynchronizer explore = JoinTheGuidesScenario(out GuideStandIn guide);
            guide.Raise(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { Kit.Pump }, 0 });
            RunUntil(() => explore.GetParameter(Kit.Pump, "Toerental") != null);

            // An empty batch of the guide's changes, after which the scenario is evaluated.
            explore.SynchronizeChanges(Encoding.UTF8.GetBytes("[]"));

            Assert.Equal(shown, Kit.Get<ParameterComponent<FloatInstance>>(display, "_runtimeParameter").name);
        }
    }
}
