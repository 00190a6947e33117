/*
 * Tests the scenario editor's change tracking. CreateScenarioBuilder must flag a spider move as a
 * change and must edit only the copies it is given. The full editor must keep its changes flagged
 * when a save fails. Scenario is one empty scenario "s" shared by all tests, so the test that
 * edits it passes a deep copy.
 */
using System.Collections.Generic;
using Echo.Create.UI;
using Echo.Scenario;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class ScenarioEditorTests : EngineTests
    {
        private static readonly ScenarioData Scenario = new ScenarioData
        {
            scenarioIdentifier = "s", scenarioContent = new ScenarioContent { interactables = new List<InteractableData>(), relations = new RelationData[0] }
        };

        [Fact]
        public void MovingOnlyASpiderCountsAsAnUnsavedChange()
        {
            ScenarioCreationData creation = ScenarioCreationData.CreateEmpty("s");
            // The spider starts at "0,0"; the move below to (40, 20) is the only change made.
            creation.scenarioContent.spiders.Add(new SpiderCreationData { spiderIdentifier = "spider", spiderContent = new SpiderCreationContent { nodePosition = "0,0" } });
            var builder = new CreateScenarioBuilder();
            builder.Initialize(Scenario, creation);

            builder.UpdateNodePosition(new SpiderCreateDataEntry { data = new SpiderCreateData { spiderIdentifier = "spider" } }, new Vector2(40, 20));

            Assert.True(builder.HasChanges);
        }

        [Fact]
        public void EditsOnTheEditorsCopyLeaveTheLoadedCreationDataAlone()
        {
            ScenarioCreationData loaded = ScenarioCreationData.CreateEmpty("s");
            var parameters = new List<ParameterData> { new ParameterData { title = "Open" } };
            loaded.scenarioContent.interactables.Add(new InteractableCreationData
            {
                interactableIdentifier = "valve", interactableContent = InteractableCreationContent.CreateDefault("0,0", parameters)
            });
            var builder = new CreateScenarioBuilder();
            // As CreateNodeEditor.Initialize: the builder works on deep copies.
            builder.Initialize(Scenario.DeepCopy(), loaded.DeepCopy());

            builder.UpdateProgressType("valve", "Open", ParameterProgressType.SPEED_BASED);

            // The loaded data keeps the default DURATION_BASED, which shows that the copy was
            // edited and not the original.
            Assert.Equal((int)ParameterProgressType.DURATION_BASED, loaded.scenarioContent.interactables[0].interactableContent.parameters[0].progressType);
        }

        [Fact]
        public void AFailedSaveKeepsTheChangesUnsaved()
        {
            StartApp("create");
            EchoCreate.authentication.currentUser = Kit.DemoUser;
            EchoCreate.scenarios.loadedScenarioCreationData = new[] { ScenarioCreationData.CreateEmpty("s") };
            EchoCreate.scenarios.SetSelectedScenario(Scenario);
            ScenarioEditorUIManager editor = AppTestUtility.Keys(Kit.ScenarioEditor(out CreateMenuManager menu));
            // A spider added through the builder gives the editor an unsaved change that could be
            // lost.
            editor.NodeEditor.builder.AddSpiderCreationData(new SpiderCreateData { spiderIdentifier = "spider" }, Vector2.zero);
            // The backend cannot be reached.
            Server.Stop();

            editor.SaveScenario();
            // Confirming the save dialog sends the request to the stopped backend.
            menu.defaultPopup.Confirm();
            // The error stays up; no refresh follows to replace it.
            Engine.RunUntil(() => !menu.defaultPopup.IsOpened, 3);

            Assert.Equal("_popupSaveErrorTitle", AppTestUtility.Text(menu.defaultPopup, "titleText"));
            Assert.True(menu.defaultPopup.IsOpened);
            // Both the error popup and the unsaved flag remain, so the change can still be saved
            // later.
            Assert.True(editor.NodeEditor.builder.HasChanges);
        }
    }
}
