using System;
using System.Collections.Generic;
using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Compares relation actions field by field and evaluates nested AND/OR conditions against live
    /// interactable instances.
    /// </summary>
    public static class RelationUtility
    {
        /// <summary>
        /// Field-wise equality; floats use exact Equals, while the end value goes through the
        /// JValue EQUALS comparison.
        /// </summary>
        public static bool AreConditionActionEqual(ConditionActionData lhs, ConditionActionData rhs)
        {
            if (lhs.interactableIdentifier != rhs.interactableIdentifier)
            {
                return false;
            }

            if (lhs.parameterTitle != rhs.parameterTitle)
            {
                return false;
            }

            if (lhs.progressType != rhs.progressType)
            {
                return false;
            }

            if (!lhs.delay.Equals(rhs.delay))
            {
                return false;
            }

            if (!lhs.speed.Equals(rhs.speed))
            {
                return false;
            }

            if (lhs.updatesDefaultBehaviour != rhs.updatesDefaultBehaviour)
            {
                return false;
            }

            if (!lhs.fallbackDuration.Equals(rhs.fallbackDuration))
            {
                return false;
            }

            if (!JValueUtility.CompareValues(lhs.newEndValue, rhs.newEndValue, ComparisonOperator.EQUALS))
            {
                return false;
            }

            return true;
        }

        public static bool AreFallbackActionEqual(FallbackActionData lhs, FallbackActionData rhs)
        {
            if (!lhs.duration.Equals(rhs.duration))
            {
                return false;
            }

            if (!JValueUtility.CompareValues(lhs.newEndValue, rhs.newEndValue, ComparisonOperator.EQUALS))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to find the relation index for an action with the same ownerIdentifier and relationIdentifier
        /// in the relations array based on the index of the relation in the owner's owned list.
        /// </summary>
        public static int FindRelationIndex(RelationData[] data,
                                            int indexInOwnerList,
                                            string relationIdentifier,
                                            string ownerIdentifier)
        {
            // indexInOwnerList is zero-based, so index 0 means the first matching relation.
            int countOccurrences = indexInOwnerList + 1;
            int foundRelations = 0;

            for (int i = 0; i < data.Length; i++)
            {
                RelationData relationData = data[i];

                if (relationData.relationIdentifier != relationIdentifier || relationData.ownerIdentifier != ownerIdentifier)
                {
                    continue;
                }

                foundRelations++;

                if (foundRelations == countOccurrences)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first interactable, in array order, that any condition of the relation
        /// refers to.
        /// </summary>
        public static bool ContainsAnyInteractable(RelationData relation, InteractableData[] interactables, out InteractableData interactable)
        {
            interactable = default;
            for (int i = 0; i < interactables.Length; i++)
            {
                if (ScenarioUtility.ContainsConditionForInteractable(relation, interactables[i].interactableIdentifier))
                {
                    interactable = interactables[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An object carries an explicit "conditional" with its "conditions"; a bare array is
        /// treated as AND. Any other token, including null, evaluates to false.
        /// </summary>
        public static bool EvaluateCondition(RelationData relation, List<InteractableInstance> context)
        {
            JToken conditionsToken = relation.conditions;

            if (conditionsToken is JObject conditionsObject) // AND/OR condition
            {
                return EvaluateConditionsObject(conditionsObject, context);
            }

            if (conditionsToken is JArray conditionsArray) // Default AND condition
            {
                return EvaluateConditionArray(conditionsArray, context, ConditionalOperator.AND);
            }

            return false;
        }

        private static bool EvaluateConditionsObject(JObject conditionsObject, List<InteractableInstance> context)
        {
            var conditionalOperator = ScenarioUtility.ToConditionalOperator(
                conditionsObject["conditional"].Value<string>()
            );

            var conditionsArray = (JArray)conditionsObject["conditions"];
            return EvaluateConditionArray(conditionsArray, context, conditionalOperator);
        }

        private static bool EvaluateConditionArray(JArray conditionsArray, List<InteractableInstance> context, ConditionalOperator conditionalOperator)
        {
            switch (conditionalOperator)
            {
                case ConditionalOperator.AND:
                    return EvaluateConditionalAnd(conditionsArray, context);
                case ConditionalOperator.OR:
                    return EvaluateConditionalOr(conditionsArray, context);
                default:
                    throw new ArgumentOutOfRangeException(nameof(conditionalOperator), conditionalOperator, null);
            }
        }

        private static bool EvaluateConditionalOr(JArray conditionsArray, List<InteractableInstance> context)
        {
            // Each element must be a JSON object or the foreach cast throws. Short-circuits on the
            // first true item; an empty array is false.
            foreach (JObject jTokenCondition in conditionsArray)
            {
                if (jTokenCondition.TryGetValue("conditional", out var conditionalToken))
                {
                    // An item with a "conditional" key is a nested group and is evaluated
                    // recursively.
                    ConditionalOperator nestedConditionalOperator = ScenarioUtility.ToConditionalOperator(conditionalToken.Value<string>());

                    var conditionsArrayToken = (JArray)jTokenCondition["conditions"];
                    if (EvaluateConditionArray(conditionsArrayToken, context, nestedConditionalOperator))
                    {
                        return true;
                    }
                }
                else
                {
                    ConditionContent condition = jTokenCondition.ToObject<ConditionContent>();
                    if (EvaluateConditionContent(condition, context))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool EvaluateConditionalAnd(JArray conditionsArray, List<InteractableInstance> context)
        {
            // Short-circuits on the first false item; an empty array is true.
            foreach (JObject jTokenCondition in conditionsArray)
            {
                if (jTokenCondition.TryGetValue("conditional", out var conditionalToken))
                {
                    ConditionalOperator nestedConditionalOperator = ScenarioUtility.ToConditionalOperator(conditionalToken.Value<string>());

                    var conditionsArrayToken = (JArray)jTokenCondition["conditions"];
                    if (!EvaluateConditionArray(conditionsArrayToken, context, nestedConditionalOperator))
                    {
                        return false;
                    }
                }
                else
                {
                    ConditionContent condition = jTokenCondition.ToObject<ConditionContent>();
                    if (!EvaluateConditionContent(condition, context))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool EvaluateConditionContent(ConditionContent conditionContent, List<InteractableInstance> context)
        {
            InteractableInstance interactableInstance = InteractableUtility.FindInteractableInstance(
                context, conditionContent.interactableIdentifier
            );

            // A missing interactable or parameter makes the condition false, so an AND fails and
            // an OR moves on.
            if (interactableInstance == null)
            {
                Debug.LogWarning($"Failed to find interactable component for: {conditionContent.interactableIdentifier} while evaluating condition.");
                return false;
            }

            return EvaluateConditionForInteractable(interactableInstance, conditionContent);
        }

        private static bool EvaluateConditionForInteractable(InteractableInstance interactable, ConditionContent conditionContent)
        {
            ParameterInstance parameterInstance = interactable.GetParameter(conditionContent.parameterTitle);
            if (parameterInstance == null)
            {
                Debug.LogWarning($"Failed to find parameter component for: {conditionContent.parameterTitle} while evaluating condition.");
                return false;
            }

            // Both the current value and the last evaluated value are passed to the comparison
            // together with the configured field value.
            JValue parameterValue = parameterInstance.GetCurrentJValue();
            JValue parameterEvaluatedValue = parameterInstance.GetLastValueAfterEvaluation();
            ComparisonOperator op = ScenarioUtility.ToComparisonOperator(conditionContent.comparison);
            return JValueUtility.CompareValues(parameterEvaluatedValue, parameterValue, conditionContent.fieldValue, op);
        }
    }
}
