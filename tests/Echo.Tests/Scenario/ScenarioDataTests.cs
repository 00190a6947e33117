using System;
using System.Linq;
using Echo.Scenario;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Echo.Tests.ScenarioRuntime
{
    public class ScenarioDataTests : EngineTests
    {
        [Fact]
        public void TheGuideReadsTheOrganisationsListsAsScenarioData()
        {
            // The value is discarded; only reading Server matters, and it happens before the guide
            // makes its requests.
            _ = Server;
            StartApp("guide");
            UserInOrganization user = Kit.DemoUser;
            ScenarioData[] scenarios = null;
            InteractableData[] interactables = null;
            ModelData[] models = null;

            EchoGuide.scenarios.DownloadScenarios(user, true, result => scenarios = result.data);
            EchoGuide.interactables.DownloadInteractables(user, result => interactables = result.data);
            EchoGuide.models.DownloadModels(user, result => models = result.data);
            // The three downloads answer through callbacks in any order. Waiting on all three
            // keeps the assertions from running on a partial result.
            RunUntil(() => scenarios != null && interactables != null && models != null);

            // Only the published scenario, its relation an AND of two conditions with its two actions.
            ScenarioData scenario = Assert.Single(scenarios);
            Assert.Equal("Pomp opstarten", scenario.scenarioContent.meta.title);
            Assert.Equal(new[] { Kit.Pump, Kit.Display }, scenario.scenarioContent.interactables.Select(i => i.interactableIdentifier));
            RelationData relation = Assert.Single(scenario.scenarioContent.relations);
            Assert.Equal("and", (string)relation.conditions["conditional"]);
            Assert.Equal(2, relation.conditions["conditions"].Count());
            Assert.Equal(new object[] { 1500.0, "Pomp draait" }, relation.actions.Select(a => a.newEndValue.Value));
            Assert.Equal(new[] { "Pomp", "Klep", "Scherm" }, interactables.Select(i => i.interactableContent.title));
            Assert.Equal("Controlekamer", Assert.Single(models).modelContent.title);
            // The guide keeps the very array handed to the callback, not a copy of it.
            Assert.Same(scenarios, EchoGuide.scenarios.loadedScenarios);
        }

        [Fact]
        public void AnEmptyListAnswerGivesNoScenarios()
        {
            // An empty answer and an empty JSON array both give an empty list, rather than null or
            // an exception.
            Assert.Empty(ScenarioJsonUtility.GetScenarioListFromJson(""));
            Assert.Empty(ScenarioJsonUtility.GetScenarioListFromJson("[]"));
        }

        /// <summary>How a setting's definition reads: its default by its type, and the options a dropdown offers.</summary>
        [Theory]
        [InlineData(Kit.Pump, "Aan", "False", "Uit|Aan")]
        [InlineData(Kit.Pump, "Stand", "1", "")]
        [InlineData(Kit.Valve, "Open", "0", "Uit|Aan")]
        [InlineData(Kit.Valve, "Druk", "1", "Laag|Normaal|Hoog")]
        [InlineData(Kit.Display, "Afbeelding", "sample.png", "")]
        public void ASettingsDefinitionReadsFromItsFields(string interactable, string setting, string defaultValue, string options)
        {
            InteractableData data = ScenarioScene.Interactables.First(i => i.interactableIdentifier == interactable);
            Assert.True(ParameterUtility.GetDataFromInteractableData(data, setting, out ParameterData parameter));
            ParameterDataType type = parameter.GetParameterDataType();

            // These are checked in this order, so a setting that qualifies for more than one kind
            // offers the first kind's options. When none applies, the list is empty, shown as ""
            // in the cases.
            string[] offered = parameter.UsesKeyValuePairConfiguration() ? parameter.GetKeyValuePairDropdownOptions()
                : parameter.UsesWildcardConfiguration() ? parameter.GetWildcardDropdownOptions(type)
                : parameter.UsesEnumValues() ? parameter.GetEnumValues() : new string[0];
            // Invariant culture keeps number formatting independent of the machine's locale.
            Assert.Equal(defaultValue, Convert.ToString(parameter.GetDefaultJValue(type).Value, System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(options, string.Join("|", offered));
        }

        [Fact]
        public void ALabelABooleanDoesNotHaveReadsAsFalseWithItsMessage()
        {
            InteractableData pump = ScenarioScene.Interactables.First(i => i.interactableIdentifier == Kit.Pump);
            ParameterUtility.GetDataFromInteractableData(pump, "Aan", out ParameterData on);
            string logged = null;
            // Only the last error message is kept; other log types leave logged as it was.
            Application.LogCallback log = (message, _, type) => logged = type == LogType.Error ? message : logged;
            Application.logMessageReceived += log;

            Assert.Equal("Aan", on.GetStringRepresentationOfBoolean(true));
            Assert.True(on.GetBooleanRepresentationOfString("Aan"));
            Assert.False(on.GetBooleanRepresentationOfString("Misschien"));
            // The handler is removed before the last assert, so a failure there leaves no handler
            // on the static event.
            Application.logMessageReceived -= log;
            Assert.Equal("Error parsing boolean representation. String value is not 'Uit' or 'Aan'. parameter: Aan, value: Misschien", logged);
        }

        /// <summary>A dial's stops: 0 → 0°, 1 → 90°, 2 → 180°.</summary>
        [Theory]
        [InlineData("closest", 0.5f, 0f)]
        [InlineData("closest", 1.6f, 180f)]
        [InlineData("closest", 2.5f, 0f)]
        [InlineData("instance", 100f, 1f)]
        [InlineData("next", 1f, 2f)]
        [InlineData("next", 2f, 2f)]
        [InlineData("next", 0.5f, 0.5f)]
        [InlineData("previous", 0f, 0f)]
        [InlineData("previous", 2f, 1f)]
        public void AValueFindsItsStopAmongTheValuePairs(string lookup, float value, float expected)
        {
            // Three stops, each instance value i at i × 90 degrees.
            InstanceGraphicValuePair[] stops = Enumerable.Range(0, 3)
                .Select(i => new InstanceGraphicValuePair { instanceValue = i, graphicValue = i * 90 }).ToArray();

            // Worked cases: 1.6 lies nearest stop 2, giving 180. GetClosestInstanceValue(100) lies
            // nearest the 90-degree stop, giving 1. Next from the last stop 2 stays at 2, and
            // previous from 2 is 1.
            float found = lookup switch
            {
                "closest" => stops.GetClosestGraphicValue(value),
                "instance" => stops.GetClosestInstanceValue(value),
                "next" => stops.GetNextInstanceValue(value),
                _ => stops.GetPreviousInstanceValue(value)
            };

            Assert.Equal(expected, found);
        }
    }
}
