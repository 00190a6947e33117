using System.Linq;
using Echo.Create.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class AddScenarioWizardTests : CreateScreens
    {
        private readonly AddScenarioWizard _wizard;

        /// <summary>
        /// The wizard over the browser, as the scene holds it: the browser's add event opens it, its four pages (model,
        /// template, title and description, summary) with their list prefabs, the text fields joined to the wizard, and its
        /// confirm event lists the scenarios again.
        /// </summary>
        public AddScenarioWizardTests()
        {
            // Added inactive, so Unity runs none of its Awake or OnEnable until the pages and
            // events below are set.
            _wizard = AppTestUtility.Keys(Kit.Add<AddScenarioWizard>(Browser, active: false));
            _wizard.gameObject.AddComponent<CanvasGroup>();
            AddScenarioModelPage models = Kit.Get<AddScenarioModelPage>(_wizard, "_modelPage");
            // A count of 0 gives no padding rows, so the tile lookup in FillIn finds only real
            // tiles.
            Kit.Set(models, "_fullListCount", 0);
            Kit.Set(models, "_modelTileObject", Kit.Prefab<CreateModelTile>().gameObject);
            Kit.Scroll(Kit.Get<ScrollRect>(models, "_modelScrollview"));
            AddScenarioTemplatePage templates = Kit.Add<AddScenarioTemplatePage>(_wizard, active: false);
            Kit.Set(templates, "fullListCount", 0);
            Kit.Set(templates, "scenarioListEntryObject", Row());
            Kit.Scroll(Kit.Get<ScrollRect>(templates, "scenarioScrollview"));
            AddScenarioDescriptionPage description = Kit.Add<AddScenarioDescriptionPage>(_wizard, active: false);
            Kit.Get<TMP_InputField>(description, "_titleInput").onValueChanged.AddListener(_wizard.UpdateScenarioTitle);
            Kit.Get<TMP_InputField>(description, "_descriptionInput").onValueChanged.AddListener(_wizard.UpdateScenarioDescription);
            AddScenarioSummaryPage summary = Kit.Get<AddScenarioSummaryPage>(_wizard, "_summaryPage");
            Kit.Get<CreateScenarioInteractablesList>(summary, "_scenarioInteractablesList").gameObject.SetActive(false);
            summary.gameObject.SetActive(false);
            // The order here is the order NextPage walks in FillIn: model, template, description,
            // summary.
            Kit.Set(_wizard, "_pages", new[] { models.gameObject, templates.gameObject, description.gameObject, summary.gameObject });
            var confirmed = new UnityEvent();
            // The list is rebuilt before the wizard closes, so Titles() sees the new scenario
            // right after the save.
            confirmed.AddListener(Browser.InitializeScenarioList);
            confirmed.AddListener(_wizard.Close);
            Kit.Set(_wizard, "onConfirmEvent", confirmed);
            Kit.Get<UnityEvent>(Browser, "_onAddScenario").AddListener(() =>
            {
                _wizard.Initialize();
                _wizard.Open();
            });
            ListScenarios();
        }

        /// <summary>The user opens the wizard, picks the model and the template and types the title (the description stays the template's).</summary>
        private void FillIn(string title, bool toSummary = true)
        {
            // Adding goes through the popup, and the wizard is only usable once it is confirmed
            // and a frame has run.
            Browser.AddScenario();
            Popup.Confirm();
            Engine.Tick();
            _wizard.GetComponentInChildren<CreateModelTile>().SelectModel(true);
            _wizard.NextPage();
            _wizard.GetComponentsInChildren<ScenarioListEntry>().First(row => row.scenarioEntryData.data.scenarioIdentifier == Template).SelectScenario(true);
            _wizard.NextPage();
            // Setting the text fires onValueChanged, which the constructor joined to
            // UpdateScenarioTitle; without that, the title never reaches the wizard.
            _wizard.GetComponentInChildren<AddScenarioDescriptionPage>().GetComponentInChildren<TMP_InputField>().text = title;
            if (toSummary)
            {
                _wizard.NextPage();
            }
        }

        [Fact]
        public void TheWizardSavesANewScenarioFromATemplate()
        {
            FillIn("Nieuw scenario");

            _wizard.SaveScenario();
            // Waits for the popup to close, so the stored rows are read after the save has gone
            // through.
            RunUntil(() => !Popup.IsOpened);

            string saved = Browser.ScenarioBeingUpdated;
            Assert.Equal("Nieuw scenario", Title(Stored("scenarios", saved)));
            Assert.Equal("Sjabloon met de pomp.", (string)Stored("scenarios", saved)["scenarioContent"]["meta"]["description"]);
            // The new scenario's creation content is the template's, copied unchanged.
            Assert.Equal(Stored("scenarioCreationData", Template)["scenarioContent"], Stored("scenarioCreationData", saved)["scenarioContent"]);
            Assert.Equal(new[] { "Klep afstellen", "Nieuw scenario" }, Titles());
        }

        [Theory]
        [InlineData("Klep afstellen", "_popupWarningDuplicateScenarioText")]
        [InlineData("Basis controlekamer", "_popupWarningDuplicateTemplateText")]
        public void ATitleInUseIsRefused(string title, string warning)
        {
            FillIn(title);

            _wizard.SaveScenario();

            // The warning tells a clash with a scenario title apart from a clash with a template
            // title.
            Assert.Equal("_popupWarningTitle: " + warning, Shown());
            Popup.Confirm();
            // A refused title must send no upload at all, not even one that arrives late.
            Assert.DoesNotContain(RequestsUpToAReload(), request => request.Contains("/Upload"));
            Assert.Equal(new[] { "Pomp opstarten", "Klep afstellen" }, StoredRows("scenarios").Select(Title));
        }

        [Theory]
        [InlineData("", false)]
        [InlineData("Nieuw scenario", true)]
        public void TheNextButtonNeedsATitle(string title, bool next)
        {
            FillIn(title, false);

            // An empty title keeps Next off, so the summary page can't be reached without one.
            Assert.Equal(next, Kit.Get<Button>(_wizard, "_nextButton").interactable);
        }
    }
}
