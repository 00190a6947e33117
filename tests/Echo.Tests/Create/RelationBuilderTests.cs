/*
 * Tests how CreateRelationBuilder regroups a relation's conditions when the operator before one
 * condition changes. Leaf and Group build the condition JSON the builder reads, and Describe
 * flattens the built root into text such as X|B,C|D,E, where bars part the root's items and commas
 * join a group's leaves. Each test builds a root and-group holding X and one or two or-groups,
 * changes the operator at a flat condition index and compares the built result.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.Create.UI;
using Echo.Scenario;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Echo.Tests
{
    public class RelationBuilderTests
    {
        /// <summary>
        /// Only the identifier differs between leaves; the rest is fixed so Describe can tell them
        /// apart by it.
        /// </summary>
        private static JObject Leaf(string id) => new JObject { ["interactableIdentifier"] = id, ["parameterTitle"] = "Open", ["comparison"] = "equals", ["fieldValue"] = 1 };

        private static JObject Group(string op, params JToken[] items) => new JObject { ["conditional"] = op, ["conditions"] = new JArray(items) };

        /// <summary>The root's items, a group's leaves joined by commas: "X|B,C|D,E".</summary>
        private static string Describe(JToken root) => string.Join("|", root["conditions"].Select(item =>
            item["conditions"] == null ? (string)item["interactableIdentifier"] : string.Join(",", item["conditions"].Select(l => (string)l["interactableIdentifier"]))));

        /// <summary>
        /// With BCDEFG and index 3 (D), AND ends the or-group before D: B,C stay a group and
        /// D,E,F,G form a new one; index 4 (E) splits after D instead, and no condition is lost.
        /// </summary>
        [Theory]
        [InlineData("BCDEFG", 3, "X|B,C|D,E,F,G")]
        [InlineData("BCDEFG", 4, "X|B,C,D|E,F,G")]
        [InlineData("BCDE", 3, "X|B,C|D,E")]
        public void SettingAndInsideAnOrGroupSplitsItAndKeepsEveryCondition(string group, int conditionIndex, string expected)
        {
            var builder = new CreateRelationBuilder();
            builder.Initialize(new RelationData
            {
                relationIdentifier = "r", ownerIdentifier = "X", actions = new List<ConditionActionData>(),
                conditions = Group("and", Leaf("X"), Group("or", group.Select(c => (JToken)Leaf(c.ToString())).ToArray()))
            });

            // Conditions count X, B, C, D...: index 3 is D.
            builder.UpdateConditionalOperator(ConditionalOperator.AND, conditionIndex);

            // The result is read from Build, not from the builder's state.
            Assert.Equal(expected, Describe(builder.Build().conditions));
        }

        [Fact]
        public void SettingOrOnAGroupsFirstConditionAfterAnotherGroupJoinsTheirConditions()
        {
            var builder = new CreateRelationBuilder();
            builder.Initialize(new RelationData
            {
                relationIdentifier = "r", ownerIdentifier = "X", actions = new List<ConditionActionData>(),
                conditions = Group("and", Leaf("X"), Group("or", Leaf("B"), Leaf("C")), Group("or", Leaf("D"), Leaf("E")))
            });

            // Index 3 is D, the first of the second group.
            builder.UpdateConditionalOperator(ConditionalOperator.OR, 3);

            Assert.Equal("X|B,C,D,E", Describe(builder.Build().conditions));
        }
    }
}
