using Echo.Create.UI;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class ScenarioBrowserTests : EngineTests
    {
        [Fact]
        public void TemplatesAreListedWhenTheOrganisationHasNoScenarios()
        {
            StartApp("create");
            EchoCreate.models.loadedModels = Kit.Seed["models"].ToObject<ModelData[]>();
            EchoCreate.scenarios.loadedScenarios = new ScenarioData[0];
            EchoCreate.scenarios.loadedScenarioTemplates = Kit.Seed["templates"].ToObject<ScenarioData[]>();
            // Kept inactive until the list below is set up.
            ScenarioBrowserManager browser = Kit.Add<ScenarioBrowserManager>(null, active: false);
            CreateScenarioList list = Kit.Get<CreateScenarioList>(browser, "_scenarioList");
            // The scene's list: no padding rows, a content object that lays out the entries.
            Kit.Set(list, "fullListCount", 0);
            Kit.Get<ScrollRect>(list, "scenarioScrollview").content = Kit.Add<VerticalLayoutGroup>(list).GetComponent<RectTransform>();
            browser.gameObject.SetActive(true);

            browser.InitializeScenarioList();

            // With no scenarios of its own, the organisation's listing falls back to the seeded
            // templates.
            Assert.Single(browser.templateScenarioEntryList);
        }
    }
}
