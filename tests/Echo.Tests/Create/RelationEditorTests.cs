/*
 * Checks the create app's relation editor. A saved relation that is reloaded into a row must
 * restore the and/or operator between grouped conditions and the row's height. Removing one row
 * must drop only that row's relation from the node editor's builder. The helpers build relation
 * JSON as text: Speed gives one condition, told apart by its fieldValue; Relation wraps a
 * condition list or group into RelationData owned by the pump; Link gives the pump-to-child
 * creation record. The constructor loads the seeded interactables and their creation data, so rows
 * can resolve the pump, valve and display.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.Create.UI;
using Echo.Scenario;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class RelationEditorTests : EngineTests
    {
        /// <summary>A condition on the pump's speed; the value tells the conditions apart.</summary>
        private static string Speed(int value) => $"{{interactableTitle:'Pomp',interactableIdentifier:'{Kit.Pump}',parameterTitle:'Toerental',comparison:'equals',fieldValue:{value}.0}}";

        /// <summary>
        /// The conditions text goes in as raw JSON, so it may be a plain array or a group object
        /// with its own conditional. JObject.Parse accepts the single quotes and unquoted keys used
        /// here.
        /// </summary>
        private static RelationData Relation(string id, string conditions) =>
            JObject.Parse($"{{relationIdentifier:'{id}',ownerIdentifier:'{Kit.Pump}',conditions:{conditions},actions:[]}}").ToObject<RelationData>();

        private static RelationCreationData Link(string id, string child) => new RelationCreationData { relationIdentifier = id, parentIdentifier = Kit.Pump, childIdentifier = child };

        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every one of them.
        /// </summary>
        public RelationEditorTests()
        {
            StartApp("create");
            EchoCreate.interactables.loadedInteractables = Kit.Seed["interactables"].ToObject<InteractableData[]>();
            EchoCreate.interactables.loadedCreationData = Kit.Seed["interactableCreateData"].ToObject<InteractableCreateData[]>();
        }

        [Fact]
        public void ReloadedGroupsShowTheOperatorThatJoinsThem()
        {
            RelationListEntry row = Object.Instantiate(Kit.RelationRow());

            // 1 AND (2 OR 3) AND (4 OR 5)
            row.Initialize(null, new[] { Link("r", Kit.Valve) },
                Relation("r", $"{{conditional:'and',conditions:[{Speed(1)},{{conditional:'or',conditions:[{Speed(2)},{Speed(3)}]}},{{conditional:'or',conditions:[{Speed(4)},{Speed(5)}]}}]}}"));

            // Each entry after the first shows the operator that joins it to the entry before it,
            // so the first is skipped: five leaf conditions give four operators.
            var operators = Kit.Get<List<RelationConditionListEntry>>(row, "_relationConditionEntries").Skip(1)
                .Select(entry => Kit.Get<Toggle>(entry, "_conditionalAndToggle").isOn ? "and" : "or");
            // Traced: 2 joins 1 by the outer and, 3 joins 2 inside the first or-group, 4 joins by
            // and, and 5 joins by or.
            Assert.Equal(new[] { "and", "or", "and", "or" }, operators);
        }

        [Fact]
        public void AReloadedRowKeepsItsPrefabsHeightWithTheMargin()
        {
            RelationListEntry prefab = Kit.RelationRow();
            // This is set on the prefab before cloning, so the clone starts from this height.
            prefab.GetComponent<LayoutElement>().minHeight = 100;
            RelationListEntry row = Object.Instantiate(prefab);

            row.Initialize(null, new[] { Link("r", Kit.Valve) }, Relation("r", $"[{Speed(1)},{Speed(2)}]"));
            Engine.Tick();

            // 164 is the prefab's 100 plus a 64 margin.
            Assert.Equal(164, row.GetComponent<LayoutElement>().minHeight);
        }

        [Fact]
        public void RemovingARelationRowRemovesItsOwnRelation()
        {
            // The pump owns a relation with the valve, then two with the display.
            ScenarioCreationData creation = ScenarioCreationData.CreateEmpty("s");
            creation.scenarioContent.relations.AddRange(new[] { Link("r1", Kit.Valve), Link("r2", Kit.Display) });
            EchoCreate.scenarios.loadedScenarioCreationData = new[] { creation };
            EchoCreate.scenarios.SetSelectedScenario(new ScenarioData
            {
                scenarioIdentifier = "s",
                scenarioContent = new ScenarioContent
                {
                    interactables = new List<InteractableData>(),
                    relations = new[] { Relation("r1", $"[{Speed(1)}]"), Relation("r2", $"[{Speed(2)}]"), Relation("r2", $"[{Speed(3)}]") }
                }
            });
            ScenarioEditorUIManager editor = Kit.ScenarioEditor(out CreateMenuManager menu);
            CreateInteractableNode node = Kit.Add<CreateInteractableNode>(editor.NodeEditor);
            node.Initialize(editor.GetDataEntry(Kit.Pump), editor);
            editor.NodeEditor.SetSelectedNode(node);
            Kit.Set(editor.RelationEditor, "_relationListEntry", Kit.RelationRow().gameObject);
            Kit.Get<ScrollRect>(editor.RelationEditor, "_scrollRect").content = Kit.Add<RectTransform>(editor.RelationEditor);
            editor.RelationEditor.ToggleWindow(true);

            // The first of the two display rows.
            editor.RelationEditor.RemoveRelation(Kit.Get<List<RelationListEntry>>(editor.RelationEditor, "_relations")[1]);
            menu.defaultPopup.Confirm();

            // Relations r1 (1.0) and the second r2 (3.0) remain, so sharing an identifier did not
            // make removing the first r2 take both.
            Assert.Equal(new[] { 1.0, 3.0 }, editor.NodeEditor.builder.GetRelationData().Select(r => (double)r.conditions[0]["fieldValue"]));
        }
    }
}
