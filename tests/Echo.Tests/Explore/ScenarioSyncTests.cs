using System.Linq;
using System.Text;
using Echo.Networking;
using Echo.Scenario;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests.Explore
{
    /// <summary>Playing the scenario with the guide.</summary>
    public class ScenarioSyncTests : ExploreTests
    {
        private const string BUTTON = "5d1c8a3e-0b7f-4a8e-9c1d-2f6b7e9a4c10";

        /// <summary>A batch of the guide's changes to the valve's Open, as its ScenarioSynchronizer sends them.</summary>
        private void Send(int synchronizer, params (ChangeType type, string field, JToken value)[] changes)
        {
            string[] batch = changes.Select(c => JsonConvert.SerializeObject(new ChangeInfo
            {
                scenarioInstanceIndex = 0, ownerActorNumber = 1, interactableIdentifier = Kit.Valve, parameterTitle = "Open", fieldName = c.field,
                changeType = c.type, value = c.value
            })).ToArray();
            Guide.Rpc(synchronizer, EchoNetwork.SynchronizeScenarioChangesForExplore, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(batch)));
        }

        /// <summary>The scenario announced as the guide's network player does on a load and on a reload, the valve's values set.</summary>
        private void Announce(int synchronizer)
        {
            Guide.Raise(MultiplayerEvent.GUIDE_INITIALIZING_SCENARIO_SCENE, Encoding.UTF8.GetBytes("[]"));
            Guide.Raise(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { Kit.Valve }, 0 });
            Send(synchronizer, (ChangeType.INITIALIZATION_VALUE, ParameterInstance.DEFAULT_VALUE_FIELD_NAME, 0f),
                (ChangeType.INITIALIZATION_VALUE, ParameterInstance.CURRENT_VALUE_FIELD_NAME, 0f));
        }

        /// <summary>The guide starts the scenario: its action opens the valve from 0 to 1 in a second, played out here.</summary>
        private void Play(int synchronizer)
        {
            Guide.Raise(MultiplayerEvent.STARTED_SCENARIO);
            var open = new ScenarioActionData
            {
                interactableIdentifier = Kit.Valve, parameterTitle = "Open", startValue = new JValue(0f), endValue = new JValue(1f), duration = 1f, speed = 1f
            };
            Send(synchronizer, (ChangeType.SCENARIO_ACTION, ParameterInstance.CURRENT_VALUE_FIELD_NAME, JObject.FromObject(open)));
        }

        [Fact]
        public void AScenarioTheGuideStopsReloadsAndRestartsPlaysHereAgain()
        {
            JoinSession();
            ParameterFillImage valve = Kit.Interactable<ParameterFillImage>(Kit.Valve, "Open");
            int synchronizer = Guide.Instantiate(PunPrefabs.SCENARIO_SYNCHRONIZER, true);
            RunUntil(() => Guide.Got(MultiplayerEvent.CLIENT_SYNCHRONIZATION_READY));
            Announce(synchronizer);
            Play(synchronizer);
            RunUntil(() => valve.Instance.currentValue == 1f);
            Guide.Raise(MultiplayerEvent.STOPPED_SCENARIO);
            RunUntil(() => EchoExplore.CurrentState == ExploreState.STOPPED_SCENARIO);
            Announce(synchronizer);
            Guide.Raise(MultiplayerEvent.RELOADED_SCENARIO);
            RunUntil(() => valve.Instance.currentValue == 0f);

            Play(synchronizer);
            RunUntil(() => valve.Instance.currentValue > 0f);
            Engine.RunFrames(29);

            // Half of the one-second opening has played here again.
            Assert.InRange(valve.Instance.currentValue, 0.4f, 0.6f);
        }

        [Fact]
        public void PressingAButtonRunsItsRelationAsksTheGuideAndShowsTheGuidesValues()
        {
            JoinSession();
            // A button of the model scene: an interactable whose parameter a UI button sets.
            ParameterUIButton button = Kit.Interactable<ParameterUIButton>(BUTTON, "Start");
            ParameterFillImage valve = Kit.Interactable<ParameterFillImage>(Kit.Valve, "Open");
            ParameterFillImage pump = Kit.Interactable<ParameterFillImage>(Kit.Pump, "Toerental");
            // The guide's scenario: pressing the button opens the valve, a relation each explore evaluates itself.
            string relations = "[{relationIdentifier:'r1',ownerIdentifier:'" + BUTTON + "',conditions:{conditional:'and',conditions:[{interactableIdentifier:'"
                + BUTTON + "',parameterTitle:'Start',comparison:'equals',fieldValue:'Pressed'}]},actions:[{interactableIdentifier:'" + Kit.Valve
                + "',parameterTitle:'Open',progressType:0,duration:0.0,delay:0.0,speed:1.0,updatesDefaultBehaviour:true,fallbackDuration:0.0,newEndValue:1.0}]}]";
            int synchronizer = Guide.Instantiate(PunPrefabs.SCENARIO_SYNCHRONIZER, true);
            RunUntil(() => Guide.Got(MultiplayerEvent.CLIENT_SYNCHRONIZATION_READY));
            Guide.Raise(MultiplayerEvent.GUIDE_INITIALIZING_SCENARIO_SCENE, Encoding.UTF8.GetBytes(JArray.Parse(relations).ToString(Formatting.None)));
            Guide.Raise(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { BUTTON, Kit.Valve, Kit.Pump }, 0 });
            Guide.Raise(MultiplayerEvent.STARTED_SCENARIO);
            RunUntil(() => EchoExplore.CurrentState == ExploreState.PLAYING_SCENARIO);

            Kit.Get<Button>(button, "_button").Click();
            RunUntil(() => Guide.Got(MultiplayerEvent.REQUEST_PARAMETER_UPDATE) && valve.Instance.currentValue == 1f);
            // The guide evaluates the request and sends its changes: the pump runs up.
            var change = new ChangeInfo
            {
                scenarioInstanceIndex = 0, ownerActorNumber = 1, interactableIdentifier = Kit.Pump, parameterTitle = "Toerental",
                fieldName = ParameterInstance.CURRENT_VALUE_FIELD_NAME, changeType = ChangeType.SCENARIO_VALUE, value = 1500f
            };
            string batch = JsonConvert.SerializeObject(new[] { JsonConvert.SerializeObject(change) });
            Guide.Rpc(synchronizer, EchoNetwork.SynchronizeScenarioChangesForExplore, Encoding.UTF8.GetBytes(batch));
            RunUntil(() => pump.Instance.currentValue == 1500f);

            // The guide hears of the press and of the action it started here.
            JObject[] requests = Guide.Received.Where(e => e.Code == (byte)MultiplayerEvent.REQUEST_PARAMETER_UPDATE)
                .Select(e => JObject.Parse((string)e.CustomData)).ToArray();
            Assert.Equal(new[] { (Kit.Valve, ChangeType.CONDITION_ACTION), (BUTTON, ChangeType.USER_VALUE) },
                requests.Select(r => ((string)r["interactableIdentifier"], (ChangeType)(int)r["changeType"])));
            Assert.Equal("Pressed", (string)requests[1]["value"]);
        }
    }
}
