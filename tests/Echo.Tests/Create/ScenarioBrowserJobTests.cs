/*
 * Drives the create app's scenario browser through listing, filter tabs, date sorting, selection,
 * renaming, description edits, duplication, deletion, templating and publishing. Each test lists
 * the scenarios, selects one by its shown title, calls a browser action and confirms the popup. It
 * then checks both the titles on screen and the record the server keeps under a collection name
 * and identifier. The draft used throughout is shown as "Klep afstellen"; the filter tabs show
 * that the seed also holds one live scenario and one template.
 */
using System;
using System.Linq;
using Echo.Create.UI;
using Echo.Scenario;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class ScenarioBrowserJobTests : CreateScreens
    {
        /// <summary>
        /// The title field of the info panel; tests write to it the way the user would type.
        /// </summary>
        private TMP_InputField InfoTitle => Kit.Get<TMP_InputField>(Browser.scenarioInfo, "_scenarioTitleText");

        /// <summary>The user turns on a filter tab.</summary>
        private void Tab(string toggle) => Kit.Get<Toggle>(Browser, toggle).isOn = true;

        [Fact]
        public void TheBrowserListsFiltersSortsAndSelectsScenarios()
        {
            // A second, older draft.
            ScenarioData older = EchoCreate.scenarios.GetScenarioByIdentifier(Draft);
            // The same scenario gets a new identifier, its own title and an earlier lastUpdated,
            // so the two drafts can be told apart in sorted lists.
            older.scenarioIdentifier = "older";
            older.scenarioContent.meta.title = "Afvoer spoelen";
            older.lastUpdated = "01-05-2024 08:00";
            EchoCreate.scenarios.loadedScenarios = EchoCreate.scenarios.loadedScenarios.Append(older).ToArray();
            ListScenarios();
            Assert.Equal(new[] { "Afvoer spoelen", "Klep afstellen" }, Titles());

            // Passing true flips the order and puts the newer draft first.
            ScenarioList.SortScenarioListByDate(true);
            Assert.Equal(new[] { "Klep afstellen", "Afvoer spoelen" }, Titles());
            Tab("_liveToggle");
            Assert.Equal(new[] { "Pomp opstarten" }, Titles());
            Tab("_templateToggle");
            Assert.Equal(new[] { "Basis controlekamer" }, Titles());
            // Switching back to the draft tab lets the select below find the draft's row.
            Tab("_conceptToggle");
            Select("Klep afstellen");

            Assert.Equal("Klep afstellen", InfoTitle.text);
            Assert.Equal("Controlekamer", AppTestUtility.Text(Browser.scenarioInfo, "_modelTitleText"));
        }

        [Fact]
        public void RenamingADraftAndEditingItsDescriptionUploadsThem()
        {
            ListScenarios();
            Select("Klep afstellen");

            InfoTitle.text = "Klep inregelen";
            Browser.scenarioInfo.SaveTitle();
            // Waits for the save popup to close so the upload is done before the list is used
            // again; the row now carries the new title.
            RunUntil(() => !Popup.IsOpened);
            Select("Klep inregelen");
            Kit.Get<TMP_InputField>(Browser.scenarioInfo, "_descriptionText").text = "Nieuwe uitleg.";
            Browser.scenarioInfo.SaveDescription();
            RunUntil(() => !Popup.IsOpened);

            Assert.Equal("Klep inregelen", Title(Stored("scenarios", Draft)));
            Assert.Equal("Nieuwe uitleg.", (string)Stored("scenarios", Draft)["scenarioContent"]["meta"]["description"]);
            Assert.Equal(new[] { "Klep inregelen" }, Titles());
        }

        [Fact]
        public void AnEmptyDescriptionSavedWithoutTypingIsNotReplacedByItsPlaceholder()
        {
            ScenarioData[] scenarios = EchoCreate.scenarios.loadedScenarios;
            // The description is blanked before listing, so the panel opens on an empty field.
            scenarios[Array.FindIndex(scenarios, scenario => scenario.scenarioIdentifier == Draft)].scenarioContent.meta.description = "";
            ListScenarios();
            Select("Klep afstellen");

            Browser.scenarioInfo.SaveDescription();

            // The field stays empty instead of taking its placeholder, and no upload goes out for
            // a description that did not change.
            Assert.Equal("", Shown());
            Assert.DoesNotContain(RequestsUpToAReload(), request => request.Contains("/UploadScenario "));
        }

        [Theory]
        [InlineData("Pomp opstarten", "_popupWarningDuplicateScenarioText")]
        [InlineData("Basis controlekamer", "_popupWarningDuplicateTemplateText")]
        public void RenamingToATitleInUseWarnsAndCancelKeepsTheOldTitle(string title, string warning)
        {
            ListScenarios();
            Select("Klep afstellen");

            InfoTitle.text = title;
            Browser.scenarioInfo.SaveTitle();
            // Each clashing title gives its own warning text: one for a live scenario's title and
            // one for a template's.
            Assert.Equal("_popupWarningTitle: " + warning, Shown());
            // Cancelling puts the old title back in the field and leaves the stored record as it
            // was.
            Popup.Cancel();

            Assert.Equal("Klep afstellen", InfoTitle.text);
            Assert.Equal("Klep afstellen", Title(Stored("scenarios", Draft)));
        }

        [Fact]
        public void DuplicatingADraftStoresACopyWithItsCreationData()
        {
            ListScenarios();
            Select("Klep afstellen");

            Browser.DuplicateScenario();
            Confirm();

            // After confirming, the browser points at the copy, and the copy's identifier is read
            // from there.
            string copy = Browser.ScenarioBeingUpdated;
            Assert.Equal("Klep afstellen_formatCopy", Title(Stored("scenarios", copy)));
            Assert.NotNull(Stored("scenarioCreationData", copy));
            Assert.Equal(new[] { "Klep afstellen", "Klep afstellen_formatCopy" }, Titles());
        }

        [Fact]
        public void DeletingADraftDeletesItAndItsCreationData()
        {
            ListScenarios();
            Select("Klep afstellen");

            Browser.DeleteScenario();
            Confirm();

            Assert.Null(Stored("scenarios", Draft));
            Assert.Null(Stored("scenarioCreationData", Draft));
            // The draft was the only row on its tab, so the list empties.
            Assert.Empty(Titles());
        }

        [Fact]
        public void ADraftBecomesATemplateAndBackADraft()
        {
            ListScenarios();
            Select("Klep afstellen");

            Browser.TemplateScenario();
            Confirm();
            // Templating moves the record from the scenarios collection to templates under the
            // same identifier and adds a suffix to its title. The list then shows the template
            // titles.
            Assert.Null(Stored("scenarios", Draft));
            Assert.Equal("Klep afstellen_formatTemplate", Title(Stored("templates", Draft)));
            Assert.Equal(new[] { "Basis controlekamer", "Klep afstellen_formatTemplate" }, Titles());

            Select("Klep afstellen_formatTemplate");
            // Deactivating a template takes it out of templates; the list then holds only the
            // suffixed title.
            Browser.DeactivateScenario();
            Confirm();

            Assert.Null(Stored("templates", Draft));
            Assert.Equal(new[] { "Klep afstellen_formatTemplate" }, Titles());
        }

        [Fact]
        public void PublishingADraftListsItLiveAndUnpublishingMakesItADraftAgain()
        {
            ListScenarios();
            Select("Klep afstellen");

            Browser.ActivateScenario();
            Confirm();
            // Publishing keeps the record in scenarios and sets its published flag. The live list
            // now holds it beside the seeded live scenario.
            Assert.True((bool)Stored("scenarios", Draft)["published"]);
            Assert.Equal(new[] { "Klep afstellen", "Pomp opstarten" }, Titles());

            Select("Klep afstellen");
            Browser.DeactivateScenario();
            Confirm();

            Assert.False((bool)Stored("scenarios", Draft)["published"]);
            Assert.Equal(new[] { "Klep afstellen" }, Titles());
        }

        [Theory]
        [InlineData(true, "_popupWarningEmptyText")]
        [InlineData(false, "_popupWarningTemplateText")]
        public void ADraftWithoutInteractablesIsNeitherPublishedNorTemplatedAtOnce(bool publish, string warning)
        {
            // With its interactables emptied, the draft can be neither published nor turned into a
            // template.
            ScenarioData[] scenarios = EchoCreate.scenarios.loadedScenarios;
            scenarios[Array.FindIndex(scenarios, s => s.scenarioIdentifier == Draft)].scenarioContent.interactables.Clear();
            ListScenarios();
            Select("Klep afstellen");

            if (publish)
            {
                Browser.ActivateScenario();
            }
            else
            {
                Browser.TemplateScenario();
            }

            // Confirming the first popup leads to the warning, and neither collection changes.
            Popup.Confirm();

            Assert.Equal("_popupWarningTitle: " + warning, Shown());
            Assert.False((bool)Stored("scenarios", Draft)["published"]);
            Assert.Null(Stored("templates", Draft));
        }
    }
}
