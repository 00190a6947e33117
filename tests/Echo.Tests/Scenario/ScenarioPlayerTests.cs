using Echo.Scenario;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class ScenarioPlayerTests : EngineTests
    {
        [Fact]
        public void RestartAfterStopAndReloadPlaysTheScenarioAgain()
        {
            StartApp("guide");
            // The seed's valve, its setting Open from 0 to 1 in one second.
            ParameterFillImage valve = Kit.Interactable<ParameterFillImage>(Kit.Valve, "Open");
            var scenario = JObject.Parse("{scenarioContent:{interactables:[{interactableIdentifier:'" + Kit.Valve + "',interactableContent:{parameters:[{title:'Open'," +
                "fields:{startValue:0.0,endValue:1.0,duration:1.0,speed:1.0,delay:0.0}}]}}],relations:[]}}").ToObject<ScenarioData>();
            ScenarioPlayer player = EchoGuide.scenarioPlaying;
            player.Initialize(scenario, Kit.Seed["interactables"].ToObject<InteractableData[]>(), 0);
            player.SetLinkedScenarioInstance(0);
            player.LoadScenario();
            player.StartScenario();
            Engine.RunFrames(30);
            player.StopScenario();
            player.ReloadScenario();

            player.RestartScenario();
            Engine.RunFrames(30);

            // Half of the one-second opening has run again.
            Assert.Equal(ScenarioState.STARTED, player.CurrentState);
            Assert.InRange(valve.Instance.currentValue, 0.4f, 0.6f);
        }
    }
}
