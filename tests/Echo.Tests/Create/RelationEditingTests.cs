using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Create.UI;
using Echo.Scenario;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class RelationEditingTests : CreateScreens
    {
        /// <summary>The user clicks the node and turns on the relation editor of the information panel.</summary>
        private RelationEditor OpenRelations(CreateNodeBase node)
        {
            // The relation editor toggle belongs to the selected node, so the click has to come
            // first.
            Click(node);
            Kit.Get<Toggle>(Library.Information, "_relationEditorToggle").isOn = true;
            return Editor.RelationEditor;
        }

        [Fact]
        public void TheUserAddsARelationAndEditsItsConditionsAndActions()
        {
            CreateNodeEditor nodes = Edit();
            RelationEditor relations = OpenRelations(nodes.GetNode(Kit.Valve));
            // The draft already gives the valve one relation; the one added below is therefore at
            // index 1.
            Assert.Single(Kit.Get<List<RelationListEntry>>(relations, "_relations"));

            relations.AddRelation();
            RelationListEntry row = Kit.Get<List<RelationListEntry>>(relations, "_relations")[1];
            row.AddCondition();
            row.AddCondition();
            List<RelationConditionListEntry> conditions = Kit.Get<List<RelationConditionListEntry>>(row, "_relationConditionEntries");
            // Of the three conditions the middle one goes; the one added last then sits at index 1
            // and is the one edited.
            row.RemoveCondition(conditions[1]);
            RelationConditionListEntry condition = conditions[1];
            condition.OnConditionalOrToggled(true);
            condition.OnParameterDropdownValueChanged(1);
            condition.OnComparisonDropdownValueChanged(Array.IndexOf(ScenarioUtility.GetComparisonOperatorNames(), "greater_than"));
            // Druk's value picked from its named values: Hoog is 8.
            CreateDynamicInputField value = Kit.Get<CreateDynamicInputField>(condition, "_valueInputField");
            // Routes the field's edits to the condition, so the dropdown pick below lands in its
            // fieldValue.
            value.onValueEdited.AddListener(condition.OnConditionValueChanged);
            Kit.Get<TMP_Dropdown>(value, "_dropdown").value = 2;
            row.AddAction();
            List<RelationActionListEntry> actions = Kit.Get<List<RelationActionListEntry>>(row, "_relationActionEntries");
            // The action added above moves to index 0 once the first one is removed; only that
            // action remains.
            row.RemoveAction(actions[0]);
            actions[0].OnDelayValueChanged("2");

            // Index 0 is the relation the draft already had.
            RelationData added = nodes.builder.GetRelationData(Kit.Valve)[1];
            Assert.Equal("or", (string)added.conditions["conditional"]);
            Assert.Equal(new[] { "Open equals 0", "Druk greater_than 8" },
                added.conditions["conditions"].Select(c => $"{c["parameterTitle"]} {c["comparison"]} {(float)c["fieldValue"]}"));
            Assert.Equal(2f, added.actions.Single().delay);
            Assert.Equal(Kit.Valve, added.ownerIdentifier);
        }

        [Theory]
        [InlineData(false, "_popupNoRelationsText")]
        [InlineData(true, "_popupNoRelationsSpiderText")]
        public void ANodeWithoutLinksGetsNoRelation(bool spider, string text)
        {
            Edit();
            // A freshly dropped node has no links, so there is nothing a relation could point at.
            CreateNodeBase node = Drop(spider ? Editor.GetScenarioToolDataEntry(ScenarioTool.Spider) : Editor.GetDataEntry(Kit.Pump));

            OpenRelations(node).AddRelation();

            Assert.Equal("_popupNoRelationsTitle: " + text, Shown());
            // The popup is the only result; no relation is stored for the node.
            Assert.Empty(Editor.NodeEditor.builder.GetRelationData(node.DataEntry.Identifier));
        }
    }
}
