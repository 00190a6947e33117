/*
 * Edits a relation's condition tree and action list in place and returns them as RelationData.
 * Conditions are either a plain JSON array or an object with a "conditional" operator and a
 * "conditions" array. Each item of that array is either a single condition or one level of nested
 * group with its own operator. Callers address conditions by one flat index over all leaves in
 * order, which GetRootLevelIndex and GetIndexInInnerConditionsArray turn into a root position and
 * a position inside a group. Changing the operator before a condition splits, merges or dissolves
 * OR groups under an AND root, and the root may be swapped for a new object or for its only group.
 * Initialize must run first, and Build reads whatever state the edits have left.
 */
using System.Collections.Generic;
using Echo.Scenario;
using Newtonsoft.Json.Linq;

namespace Echo.Create.UI
{
    public class CreateRelationBuilder
    {
        private string _relationIdentifier;
        private string _ownerIdentifier;
        /// <summary>
        /// Holds either a JArray or a JObject root. Any other token, including null, makes every
        /// condition method do nothing, because no switch case matches. Several methods replace it
        /// with a new object.
        /// </summary>
        private JToken _conditions;
        private List<ConditionActionData> _actions;

        /// <summary>
        /// Must be called before any other method: until then _actions is null and the action
        /// methods throw. The action list is copied into a new list, but the conditions token is
        /// kept as given without cloning, so condition edits change that token in place until the
        /// root is replaced.
        /// </summary>
        public void Initialize(RelationData data)
        {
            _relationIdentifier = data.relationIdentifier;
            _ownerIdentifier = data.ownerIdentifier;
            _conditions = data.conditions;
            _actions = new List<ConditionActionData>(data.actions);
        }

        /// <summary>
        /// An array root just gets the new condition appended; an object root is handled according
        /// to its operator.
        /// </summary>
        public void AddCondition(ConditionContent content)
        {
            switch (_conditions)
            {
                case JArray array:
                    AddConditionToArray(array, content);
                    break;
                case JObject obj:
                    AddConditionToObject(obj, content);
                    break;
            }
        }

        private void AddConditionToArray(JArray conditionsArray, ConditionContent content)
        {
            // The content is serialized to a fresh JToken, so later changes to the content object
            // do not reach the stored condition.
            var conditionToken = JToken.FromObject(content);
            conditionsArray.Add(conditionToken);
        }

        private void AddConditionToObject(JObject conditionsObject, ConditionContent content)
        {
            // Only AND and OR are handled; a root with any other operator keeps its conditions
            // unchanged.
            switch (ScenarioUtility.ToConditionalOperator(conditionsObject["conditional"].Value<string>()))
            {
                case ConditionalOperator.AND:
                    AddConditionToAndObject(conditionsObject, content);
                    break;
                case ConditionalOperator.OR:
                    AddConditionToOrObject(conditionsObject, content);
                    break;
            }
        }

        private void AddConditionToAndObject(JObject conditionsObject, ConditionContent content)
        {
            // Under an AND root the new condition simply becomes one more root item.
            var conditionsArray = (JArray)conditionsObject["conditions"];
            AddConditionToArray(conditionsArray, content);
        }

        private void AddConditionToOrObject(JObject conditionsObject, ConditionContent content)
        {
            var conditionsArray = (JArray)conditionsObject["conditions"];
            AddConditionToArray(conditionsArray, content);

            // The new item was appended to an OR root, so it is then split off with AND. For
            // example, OR(A,B) plus C becomes [A,B,C]; index 2 reaches the last-item branch of
            // InsertConditionalAndIntoObject, giving AND(OR(A,B), C). The root count minus one
            // serves as the flat index, and it matches the new condition when every root item is a
            // single condition.
            var indexInnerConditionToInsertAnd = conditionsArray.Count - 1;
            InsertConditionalAnd(conditionsObject, indexInnerConditionToInsertAnd);
        }

        /// <summary>
        /// conditionIndex counts leaves across the whole tree; for an array root it is simply the
        /// array position.
        /// </summary>
        public void RemoveCondition(int conditionIndex)
        {
            switch (_conditions)
            {
                case JArray array:
                    RemoveConditionFromArray(array, conditionIndex);
                    break;
                case JObject obj:
                    RemoveConditionFromObject(obj, conditionIndex);
                    break;
            }
        }

        private void RemoveConditionFromArray(JArray conditionsArray, int index)
        {
            // JArray.RemoveAt throws ArgumentOutOfRangeException for an index outside the array.
            conditionsArray.RemoveAt(index);
        }

        private void RemoveConditionFromObject(JObject conditionsObject, int conditionIndex)
        {
            // The flat index is mapped to its root item. A single condition is removed outright,
            // while a group needs restructuring. Removing a root item never collapses the root,
            // even when only one item remains.
            var rootLevelIndex = GetRootLevelIndex(conditionsObject, conditionIndex);

            var conditionsArray = (JArray)conditionsObject["conditions"];
            var targetConditionObject = (JObject)conditionsArray[rootLevelIndex];

            if (targetConditionObject.ContainsKey("conditional"))
            {
                RemoveConditionFromConditionalObject(conditionsObject, conditionIndex, rootLevelIndex, conditionsArray,
                    targetConditionObject);
            }
            else
            {
                RemoveConditionFromArray(conditionsArray, rootLevelIndex);
            }
        }

        /// <summary>
        /// Runs when the removed leaf sits in a group. A group of three or more just loses that
        /// leaf. A pair cannot stay a group of one, so it is dissolved or merged into what comes
        /// before it, and the surviving leaf stays OR-joined to its left neighbour.
        /// </summary>
        private void RemoveConditionFromConditionalObject(JObject conditionsObject, int conditionIndex,
            int rootLevelIndex, JArray conditionsArray, JObject targetConditionObject)
        {
            var innerConditionsArray = (JArray)targetConditionObject["conditions"];
            var indexInnerConditionsArray = GetIndexInInnerConditionsArray(conditionsObject, conditionIndex);

            if (innerConditionsArray.Count == 2)
            {
                if (indexInnerConditionsArray == 0)
                {
                    // Removing the first leaf of a pair means the survivor must be OR-joined to
                    // the item before the group. Because rootLevelIndex - 1 is read, the group
                    // must not be the first root item.
                    var conditionNextToObject = (JObject)innerConditionsArray[1];

                    var rootLevelPreviousObject = (JObject)conditionsArray[rootLevelIndex - 1];
                    // AND(OR(A,B), OR(C,D)) with C removed: D is appended to the earlier group,
                    // giving AND(OR(A,B,D)), and the old group is dropped. Newtonsoft clones a
                    // token that still has a parent when it is added, so D is copied before its
                    // old group goes.
                    if (rootLevelPreviousObject.ContainsKey("conditional"))
                    {
                        ((JArray)rootLevelPreviousObject["conditions"]).Add(conditionNextToObject);
                        conditionsArray.RemoveAt(rootLevelIndex);
                    }
                    else
                    {
                        // A plain predecessor takes the removed leaf's place. AND(X, OR(C,D)) with
                        // C removed gives inner [X, D]; X then leaves the root, giving
                        // AND(OR(X,D)).
                        innerConditionsArray.RemoveAt(0);
                        innerConditionsArray.Insert(0, rootLevelPreviousObject);
                        conditionsArray.RemoveAt(rootLevelIndex - 1);
                    }
                }
                else
                {
                    // Removing the second leaf of a pair puts the first leaf in place of the whole
                    // group, so AND(X, OR(C,D)) with D removed gives AND(X, C).
                    var previousObject = (JObject)innerConditionsArray[0];

                    conditionsArray.RemoveAt(rootLevelIndex);
                    conditionsArray.Insert(rootLevelIndex, previousObject);
                }
            }
            else
            {
                innerConditionsArray.RemoveAt(indexInnerConditionsArray);
            }
        }

        /// <summary>
        /// Sets the operator between leaf conditionIndex and the leaf before it, so there must be a
        /// leaf before the target.
        /// </summary>
        public void UpdateConditionalOperator(ConditionalOperator conditionalOperator, int conditionIndex)
        {
            switch (_conditions)
            {
                case JArray conditionsArray:
                    OnConditionOperatorUpdateOnConditionsArray(conditionsArray, conditionalOperator, conditionIndex);
                    break;
                case JObject conditionsObject:
                    OnConditionOperatorUpdateOnConditionsObject(conditionsObject, conditionalOperator, conditionIndex);
                    break;
            }
        }

        private void OnConditionOperatorUpdateOnConditionsArray(JArray conditionsArray,
            ConditionalOperator conditionalOperator, int conditionIndex)
        {
            // Two leaves with the second one targeted: the whole pair takes the new operator, so
            // [A,B] with OR becomes OR(A,B). Otherwise the array is first wrapped as an AND root
            // and the operator is inserted as for an object root. Either way _conditions becomes a
            // new object.
            if (conditionsArray.Count == 2 && conditionIndex == 1)
            {
                _conditions = CreateConditionalObjectFromArray(conditionalOperator, conditionsArray);
            }
            else
            {
                _conditions = CreateConditionalObjectFromArray(ConditionalOperator.AND, conditionsArray);
                InsertConditionalOperator((JObject)_conditions, conditionalOperator, conditionIndex);
            }
        }

        private void OnConditionOperatorUpdateOnConditionsObject(JObject conditionsObject,
            ConditionalOperator conditionalOperator, int conditionIndex)
        {
            // With exactly two leaves the operator is simply the root's own. Otherwise the tree is
            // reshaped around the target.
            if (GetTotalConditionCount(conditionsObject) == 2 && conditionIndex == 1)
            {
                conditionsObject["conditional"] = conditionalOperator.ToConditionalString();
            }
            else
            {
                InsertConditionalOperator(conditionsObject, conditionalOperator, conditionIndex);
            }
        }

        /// <summary>
        /// Replaces one leaf with freshly serialized content, leaving operators and grouping as
        /// they are.
        /// </summary>
        public void UpdateCondition(ConditionContent content, int conditionIndex)
        {
            switch (_conditions)
            {
                case JArray conditionsArray:
                    UpdateConditionInArray(conditionsArray, content, conditionIndex);
                    break;
                case JObject conditionsObject:
                    UpdateConditionInObject(conditionsObject, content, conditionIndex);
                    break;
            }
        }

        private void UpdateConditionInArray(JArray conditionsArray, ConditionContent content, int conditionIndex)
        {
            var newCondition = JToken.FromObject(content);
            conditionsArray[conditionIndex] = newCondition;
        }

        private void UpdateConditionInObject(JObject conditionsObject, ConditionContent content, int conditionIndex)
        {
            // The flat index picks the root item; inside a group, the inner position then picks
            // the leaf.
            var rootLevelIndex = GetRootLevelIndex(conditionsObject, conditionIndex);
            var conditionsArray = (JArray)conditionsObject["conditions"];
            var conditionObject = (JObject)conditionsArray[rootLevelIndex];

            if (conditionObject.ContainsKey("conditional"))
            {
                var indexInnerConditionsArray = GetIndexInInnerConditionsArray(conditionsObject, conditionIndex);
                var innerConditionsArray = (JArray)conditionObject["conditions"];

                innerConditionsArray[indexInnerConditionsArray] = JToken.FromObject(content);
            }
            else
            {
                conditionsArray[rootLevelIndex] = JToken.FromObject(content);
            }
        }

        /// <summary>
        /// Action edits touch only the list copied in Initialize and are independent of the
        /// condition tree.
        /// </summary>
        public void AddAction(ConditionActionData actionData)
        {
            _actions.Add(actionData);
        }

        /// <summary>
        /// List indexing throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
        /// </summary>
        public void RemoveAction(int index)
        {
            _actions.RemoveAt(index);
        }

        public void UpdateAction(ConditionActionData actionData, int index)
        {
            _actions[index] = actionData;
        }

        /// <summary>
        /// Dispatches to the AND or OR reshaping; any other operator leaves the tree unchanged.
        /// </summary>
        private void InsertConditionalOperator(JObject conditionsObject, ConditionalOperator conditionalOperator,
            int conditionIndex)
        {
            switch (conditionalOperator)
            {
                case ConditionalOperator.AND:
                    InsertConditionalAnd(conditionsObject, conditionIndex);
                    break;
                case ConditionalOperator.OR:
                    InsertConditionalOr(conditionsObject, conditionIndex);
                    break;
            }
        }

        /// <summary>
        /// Breaks the OR chain at the target so that it is AND-joined to what precedes it. A target
        /// inside a group and a target that is a single root item need different handling.
        /// </summary>
        private void InsertConditionalAnd(JObject conditionsObject, int conditionIndex)
        {
            var conditionsArray = (JArray)conditionsObject["conditions"];

            var rootLevelIndex = GetRootLevelIndex(conditionsObject, conditionIndex);

            var targetConditionObject = (JObject)conditionsArray[rootLevelIndex];

            if (targetConditionObject.ContainsKey("conditional"))
            {
                InsertConditionalAndIntoConditionalObject(conditionsObject, conditionIndex, conditionsArray,
                    rootLevelIndex, targetConditionObject);
            }
            else
            {
                InsertConditionalAndIntoObject(conditionsObject, conditionsArray, rootLevelIndex);
            }
        }

        /// <summary>
        /// A pair dissolves: AND(X, OR(B,C)) with C set to AND becomes AND(X, B, C), with both
        /// leaves inserted in order at the group's old position. Longer groups are split instead.
        /// </summary>
        private void InsertConditionalAndIntoConditionalObject(JObject conditionsObject, int conditionIndex,
            JArray conditionsArray, int rootLevelIndex, JObject targetConditionObject)
        {
            var indexInnerConditionsArray = GetIndexInInnerConditionsArray(conditionsObject, conditionIndex);
            var innerConditionsArray = (JArray)targetConditionObject["conditions"];

            if (innerConditionsArray.Count == 2)
            {
                conditionsArray.RemoveAt(rootLevelIndex);

                var currentIndexToInsert = rootLevelIndex;
                foreach (JObject conditionObject in innerConditionsArray)
                {
                    conditionsArray.Insert(currentIndexToInsert, conditionObject);
                    currentIndexToInsert++;
                }
            }
            else
            {
                // Target second in a longer group: the first leaf moves out in front, so AND(X,
                // OR(A,B,C)) with B set to AND becomes AND(X, A, OR(B,C)).
                if (indexInnerConditionsArray == 1)
                {
                    var firstInnerObject = (JObject)innerConditionsArray[indexInnerConditionsArray - 1];
                    innerConditionsArray.RemoveAt(indexInnerConditionsArray - 1);
                    conditionsArray.Insert(rootLevelIndex, firstInnerObject);
                }
                else if (indexInnerConditionsArray == innerConditionsArray.Count - 1)
                {
                    // Target last: it moves out just after the group, so AND(X, OR(A,B,C)) with C
                    // set to AND becomes AND(X, OR(A,B), C).
                    var lastInnerObject = (JObject)innerConditionsArray[indexInnerConditionsArray];
                    innerConditionsArray.RemoveAt(indexInnerConditionsArray);
                    conditionsArray.Insert(rootLevelIndex + 1, lastInnerObject);
                }
                else
                {
                    // Target in the middle: the leaves before it form a new OR group placed ahead
                    // of the target group. For example, AND(X, OR(A,B,C,D)) with C set to AND
                    // becomes AND(X, OR(A,B), OR(C,D)).
                    ConvertToOr(0, indexInnerConditionsArray - 1, rootLevelIndex);

                    // The target group now starts at the split item and keeps the rest, so this
                    // range is empty and the group made from it is removed again.
                    var beginIndex = innerConditionsArray.Count;
                    var endIndex = beginIndex + (innerConditionsArray.Count - (beginIndex + 1));
                    ConvertToOr(beginIndex, endIndex, rootLevelIndex + 1);

                    conditionsArray.RemoveAt(rootLevelIndex + 1);
                }
            }

            // Moves inner leaves beginIndex through endIndex into a new OR group inserted at the
            // given root position. Each pass reads and removes at beginIndex, since each removal
            // shifts the next leaf there. An end below the begin yields an empty group.
            void ConvertToOr(int beginIndex, int endIndex, int rootLevelIndexToInsert)
            {
                var conditionsArrayForCreatingOrObject = new JArray();
                for (var i = beginIndex; i <= endIndex; i++)
                {
                    // Newtonsoft clones a token that still has a parent when it is added, so the
                    // copy goes into the new group and the original is removed next.
                    conditionsArrayForCreatingOrObject.Add(innerConditionsArray[beginIndex]);
                    innerConditionsArray.RemoveAt(beginIndex);
                }

                var orObject = CreateConditionalObjectFromArray(ConditionalOperator.OR,
                    conditionsArrayForCreatingOrObject);
                conditionsArray.Insert(rootLevelIndexToInsert, orObject);
            }
        }

        /// <summary>
        /// The target is a single root item, so the root becomes AND. Items before the target are
        /// gathered into one OR group, and the target with the items after it into another.
        /// </summary>
        private void InsertConditionalAndIntoObject(JObject conditionsObject, JArray conditionsArray,
            int rootLevelIndex)
        {
            conditionsObject["conditional"] = ConditionalOperator.AND.ToConditionalString();

            // Target second: OR(A,B,C) with B set to AND becomes AND(A, OR(B,C)), since the range
            // runs from 1 to Count - 1.
            if (rootLevelIndex == 1)
            {
                var beginIndex = rootLevelIndex;
                var endIndex = beginIndex + (conditionsArray.Count - (beginIndex + 1));
                ConvertToOr(beginIndex, endIndex);
            }
            else if (rootLevelIndex == conditionsArray.Count - 1)
            {
                // Target last: OR(A,B,C) with C set to AND becomes AND(OR(A,B), C).
                var beginIndex = 0;
                var endIndex = rootLevelIndex - 1;
                ConvertToOr(beginIndex, endIndex);
            }
            else
            {
                // Target in the middle: OR(A,B,C,D) with C set to AND first becomes [OR(A,B), C,
                // D]. The second range is then 1 to Count - 1 of that shorter array, giving
                // AND(OR(A,B), OR(C,D)).
                var beginIndex = 0;
                var endIndex = rootLevelIndex - 1;
                ConvertToOr(beginIndex, endIndex);

                beginIndex = 1;
                endIndex = beginIndex + (conditionsArray.Count - (beginIndex + 1));
                ConvertToOr(beginIndex, endIndex);
            }

            // Gathers root items beginIndex through endIndex into an OR group inserted where they
            // began, reading and removing at beginIndex on each pass.
            void ConvertToOr(int beginIndex, int endIndex)
            {
                var conditionsArrayForCreatingOrObject = new JArray();
                for (var i = beginIndex; i <= endIndex; i++)
                {
                    conditionsArrayForCreatingOrObject.Add(conditionsArray[beginIndex]);
                    conditionsArray.RemoveAt(beginIndex);
                }

                var orObject = CreateConditionalObjectFromArray(ConditionalOperator.OR,
                    conditionsArrayForCreatingOrObject);
                conditionsArray.Insert(beginIndex, orObject);
            }
        }

        /// <summary>
        /// Joins the target to the item before it with OR, so the target's root item must not be
        /// the first one.
        /// </summary>
        private void InsertConditionalOr(JObject conditionsObject, int conditionIndex)
        {
            var conditionsArray = (JArray)conditionsObject["conditions"];

            var rootLevelIndex = GetRootLevelIndex(conditionsObject, conditionIndex);
            var targetConditionObject = (JObject)conditionsArray[rootLevelIndex];

            var indexConditionToMergeOr = rootLevelIndex - 1;

            if (targetConditionObject.ContainsKey("conditional"))
            {
                var indexInnerConditionsArray = GetIndexInInnerConditionsArray(conditionsObject, conditionIndex);
                var innerConditionsArray = (JArray)targetConditionObject["conditions"];

                // The target heads its group, so the root item before it is pulled into the front:
                // A AND OR(B,C), with B set to OR, becomes OR(A,B,C). A group before it brings its
                // conditions: OR(A,B) AND OR(C,D), with C set to OR, becomes OR(A,B,C,D).
                if (indexInnerConditionsArray == 0)
                {
                    var conditionToMergeOr = (JObject)conditionsArray[indexConditionToMergeOr];
                    conditionsArray.RemoveAt(indexConditionToMergeOr);

                    var conditionsToMergeOr = conditionToMergeOr.ContainsKey("conditional")
                        ? (JArray)conditionToMergeOr["conditions"]
                        : new JArray(conditionToMergeOr);
                    for (var i = conditionsToMergeOr.Count - 1; i >= 0; i--)
                    {
                        innerConditionsArray.Insert(0, conditionsToMergeOr[i]);
                    }
                }
                else
                {
                    // Target after the first leaf of its group: the group's own operator becomes
                    // OR.
                    targetConditionObject["conditional"] = ConditionalOperator.OR.ToConditionalString();
                }
            }
            else
            {
                // Plain target after a group: it joins that group, so AND(OR(A,B), C) with C set
                // to OR gives [OR(A,B,C)].
                var conditionToMerge = (JObject)conditionsArray[indexConditionToMergeOr];

                if (conditionToMerge.ContainsKey("conditional"))
                {
                    var innerConditionsArray = (JArray)conditionToMerge["conditions"];
                    innerConditionsArray.Add(targetConditionObject);

                    conditionsArray.RemoveAt(rootLevelIndex);
                }
                else
                {
                    // Plain target after a plain item: after the first removal the target has
                    // shifted to the same index, so both are removed and OR(previous, target)
                    // takes their place. AND(A,B,C) with B set to OR gives AND(OR(A,B), C).
                    conditionsArray.RemoveAt(indexConditionToMergeOr);
                    conditionsArray.RemoveAt(indexConditionToMergeOr);

                    var orObject = CreateConditionalObjectFromArray(ConditionalOperator.OR,
                        new JArray(conditionToMerge, targetConditionObject));
                    conditionsArray.Insert(indexConditionToMergeOr, orObject);
                }
            }

            // When merging leaves a single root item, that item becomes the root. AND(A, OR(B,C))
            // with B set to OR therefore ends as OR(A,B,C) rather than a one-item AND.
            if (conditionsArray.Count == 1)
            {
                _conditions = (JObject)conditionsArray[0];
            }
        }

        /// <summary>
        /// The given array becomes the group's conditions; Newtonsoft clones it if it already has a
        /// parent.
        /// </summary>
        private static JObject CreateConditionalObjectFromArray(ConditionalOperator conditionalOperator,
            JArray conditionsArray)
        {
            return new JObject
            {
                ["conditional"] = conditionalOperator.ToConditionalString(),
                ["conditions"] = conditionsArray
            };
        }

        /// <summary>
        /// Counts leaves: a group adds its inner count and a single condition adds one. Any item
        /// with a "conditions" key counts as a group here.
        /// </summary>
        private static int GetTotalConditionCount(JObject conditionsObject)
        {
            var totalConditionCount = 0;
            foreach (JObject conditionObject in (JArray)conditionsObject["conditions"])
            {
                if (conditionObject.TryGetValue("conditions", out var tokenConditions))
                {
                    var innerConditionsArray = (JArray)tokenConditions;
                    totalConditionCount += innerConditionsArray.Count;
                }
                else
                {
                    totalConditionCount++;
                }
            }

            return totalConditionCount;
        }

        /// <summary>
        /// Maps a flat leaf index to the root item that holds it, keeping a running leaf count
        /// across the items. For [A, OR(B,C), D], index 2 returns 1 and index 3 returns 2. It
        /// returns -1 past the last leaf.
        /// </summary>
        private static int GetRootLevelIndex(JObject conditionsObject, int conditionIndex)
        {
            var index = 0;
            var currentConditionIndex = 0;
            foreach (JObject conditionObject in (JArray)conditionsObject["conditions"])
            {
                if (conditionObject.TryGetValue("conditions", out var tokenConditions))
                {
                    var innerConditionsArray = (JArray)tokenConditions;
                    if (conditionIndex < currentConditionIndex + innerConditionsArray.Count)
                    {
                        return index;
                    }

                    currentConditionIndex += innerConditionsArray.Count;
                }
                else
                {
                    if (conditionIndex == currentConditionIndex)
                    {
                        return index;
                    }

                    currentConditionIndex++;
                }

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Uses the same walk to give the position inside the holding group. For [A, OR(B,C), D],
        /// index 2 returns 1, which is C. A single condition gives 0, and -1 means past the last
        /// leaf.
        /// </summary>
        private static int GetIndexInInnerConditionsArray(JObject conditionsObject, int conditionIndex)
        {
            var currentIndex = 0;
            foreach (JObject conditionObject in (JArray)conditionsObject["conditions"])
            {
                if (conditionObject.TryGetValue("conditions", out var tokenConditions))
                {
                    var innerConditionsArray = (JArray)tokenConditions;

                    if (conditionIndex < currentIndex + innerConditionsArray.Count)
                    {
                        return conditionIndex - currentIndex;
                    }

                    currentIndex += innerConditionsArray.Count;
                }
                else
                {
                    if (conditionIndex == currentIndex)
                    {
                        return 0;
                    }

                    currentIndex++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Hands out the builder's own conditions token and action list without copying them here.
        /// </summary>
        public RelationData Build()
        {
            return new RelationData
            {
                relationIdentifier = this._relationIdentifier,
                ownerIdentifier = this._ownerIdentifier,
                conditions = this._conditions,
                actions = this._actions
            };
        }
    }
}
