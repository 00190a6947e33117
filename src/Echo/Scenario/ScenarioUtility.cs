using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Extension helpers for scenario relation data. Conditions may be a JArray, or a JObject
    /// holding a "conditions" array, and entries carrying a "conditional" key are nested groups
    /// searched recursively.
    /// </summary>
    public static class ScenarioUtility
    {
        /// <summary>
        /// Converts a string to its corresponding <see cref="ConditionalOperator"/> counterpart.
        /// </summary>
        /// <param name="value">The string that represents the conditional operator.</param>
        /// <returns>The conditional operator that is represented by the string.</returns>
        /// <exception cref="ArgumentException">If the conditional operator string is unknown.</exception>
        public static ConditionalOperator ToConditionalOperator(this string value)
        {
            // Matching is exact and case-sensitive, so "AND" or " and" is rejected rather than
            // mapped.
            switch (value)
            {
                // Check AND and OR cases.
                case "and":
                    return ConditionalOperator.AND;
                case "or":
                    return ConditionalOperator.OR;
                
                // If not found, throw so that scenario creator fixes its condition data.
                default:
                    throw new ArgumentException("Invalid conditional operator: " + value);
            }
        }

        /// <summary>
        /// Converts a <see cref="ConditionalOperator"/> to its string counterpart.
        /// </summary>
        /// <param name="conditionalOperator">The conditional operator to convert.</param>
        /// <returns>The equivalent string representation of the conditional operator.</returns>
        public static string ToConditionalString(this ConditionalOperator conditionalOperator) => conditionalOperator switch
        {
            ConditionalOperator.AND => "and",
            ConditionalOperator.OR => "or",
            _ => throw new ArgumentOutOfRangeException(nameof(conditionalOperator), conditionalOperator, null)
        };

        /// <summary>
        /// Converts a string to its corresponding <see cref="ComparisonOperator"/> counterpart.
        /// </summary>
        /// <param name="value">The string to convert.</param>
        /// <returns>The comparison operator equivalent.</returns>
        /// <exception cref="System.FormatException">If the string does not represent a valid comparison operator.</exception>
        public static ComparisonOperator ToComparisonOperator(this string value)
        {
            // Keys are the lowercase enum names, so they line up with GetComparisonOperatorNames;
            // renaming an enum member needs a matching key change here and in ToComparisonString.
            switch (value)
            {
                case "equals":
                    return ComparisonOperator.EQUALS;
                case "not_equals":
                    return ComparisonOperator.NOT_EQUALS;
                case "greater_than":
                    return ComparisonOperator.GREATER_THAN;
                case "less_than":
                    return ComparisonOperator.LESS_THAN;
                case "greater_than_or_equal_to":
                    return ComparisonOperator.GREATER_THAN_OR_EQUAL_TO;
                case "less_than_or_equal_to":
                    return ComparisonOperator.LESS_THAN_OR_EQUAL_TO;
                    
                // If not found, throw so that scenario creator fixes its condition data.
                default:
                    // This throws FormatException, unlike ToConditionalOperator, which throws
                    // ArgumentException; callers that catch by type must handle both.
                    throw new FormatException("Invalid operator string format for: " + value);
            }
        }
        
        /// <summary>
        /// Converts a <see cref="ComparisonOperator"/> to its string counterpart.
        /// </summary>
        /// <param name="comparisonOperator">The operator to convert.</param>
        /// <returns>The equivalent comparison operator string.</returns>
        public static string ToComparisonString(this ComparisonOperator comparisonOperator) => comparisonOperator switch
        {
            ComparisonOperator.EQUALS => "equals",
            ComparisonOperator.NOT_EQUALS => "not_equals",
            ComparisonOperator.GREATER_THAN => "greater_than",
            ComparisonOperator.LESS_THAN => "less_than",
            ComparisonOperator.GREATER_THAN_OR_EQUAL_TO => "greater_than_or_equal_to",
            ComparisonOperator.LESS_THAN_OR_EQUAL_TO => "less_than_or_equal_to",
            _ => throw new ArgumentOutOfRangeException(nameof(comparisonOperator), comparisonOperator, null)
        };
        
        /// <summary>
        /// Base the duration of an action on the speed of a parameter change.
        /// </summary>
        /// <param name="currentValue">The parameter's current value.</param>
        /// <param name="action">The action on the parameter.</param>
        public static void BaseActionDurationOnSpeed(JValue currentValue, ref ConditionActionData action)
        {
            // Only float values have a speed-based duration; an integer, boolean or string value
            // leaves the action's duration as it was.
            if (currentValue.Type != JTokenType.Float)
                return;

            float prevValue = currentValue.Value<float>();
            // The end value is read as float even when its token type differs, so newEndValue must
            // be convertible to float or this throws.
            float newValue = action.newEndValue.Value<float>();
            
            // Duration is distance divided by speed, so going from 10 to 4 at speed 2 takes 3. A
            // speed of zero gives infinity, or NaN when the values are equal.
            action.duration = Mathf.Abs(newValue - prevValue) / action.speed;
        }
        
        /// <summary>
        /// Returns the enum names lowercased with the invariant culture, so the output does not
        /// change with the device locale. For example GREATER_THAN becomes "greater_than", which
        /// matches the strings that ToComparisonOperator accepts.
        /// </summary>
        public static string[] GetComparisonOperatorNames()
        {
            string[] names = Enum.GetNames(typeof(ComparisonOperator));

            return names.Select(name =>
            {
                return name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            }).ToArray();
        }

        /// <summary>
        /// Adds to the caller's list rather than replacing it, so repeated calls can add the same
        /// relation more than once.
        /// </summary>
        public static void AddRelationsToEvaluate(RelationData[] allRelations, ParameterInfo parameterInfo, List<RelationData> relationsToEvaluate)
        {
            foreach (var relationData in allRelations)
            {
                if (ContainsConditionForParameter(relationData, parameterInfo))
                {
                    relationsToEvaluate.Add(relationData);
                }
            }
        }

        /// <summary>
        /// True when any leaf condition, at any nesting depth, targets the same interactable and
        /// parameter and has a field value equal to the one in info. A conditions token of any
        /// other shape, including null, gives false.
        /// </summary>
        public static bool CanCancelActionInRelation(RelationData relation, ChangeCancelationInfo info)
        {
            var conditions = relation.conditions;
            switch (conditions)
            {
                case JObject conditionsObject:
                    return ContainsValueInConditions(conditionsObject, info);
                case JArray conditionsArray:
                    return ContainsValueInConditions(conditionsArray, info);
            }

            return false;
        }

        private static bool ContainsValueInConditions(JObject conditionsObject, ChangeCancelationInfo info)
        {
            // A JObject without a "conditions" key passes null on, and the foreach over it then
            // throws.
            var conditions = (JArray) conditionsObject["conditions"];
            return ContainsValueInConditions(conditions, info);
        }

        private static bool ContainsValueInConditions(JArray conditionsArray, ChangeCancelationInfo info)
        {
            foreach (var jToken in conditionsArray)
            {
                // Every entry must be a JObject; any other token makes this cast throw.
                var conditionJObject = (JObject) jToken;
                
                // A nested group matches when any of its leaves matches, so this search treats AND
                // and OR groups alike.
                if (conditionJObject.ContainsKey("conditional"))
                {
                    if (!ContainsValueInConditions((JArray) conditionJObject["conditions"], info))
                        continue;

                    return true;
                }
                
                var condition = conditionJObject.ToObject<ConditionContent>();
                if (condition.interactableIdentifier != info.interactableIdentifier ||
                    condition.parameterTitle != info.parameterTitle ||
                    !JValueUtility.CompareValues(condition.fieldValue, info.fieldValue, ComparisonOperator.EQUALS))
                    continue;
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when any leaf condition, at any depth, equals any of the given parameters, compared
        /// with ParameterInfo.Equals.
        /// </summary>
        public static bool ContainsConditionForParameters(RelationData relation, ICollection<ParameterInfo> parameters)
        {
            var conditions = relation.conditions;
            switch (conditions)
            {
                case JObject conditionsObject:
                    return ContainsConditionForParameters(conditionsObject, parameters);
                case JArray conditionsArray:
                    return ContainsConditionForParameters(conditionsArray, parameters);
            }

            return false;
        }
        
        private static bool ContainsConditionForParameters(JArray conditionsArray, ICollection<ParameterInfo> parameters)
        {
            foreach (var jToken in conditionsArray)
            {
                var conditionJObject = (JObject) jToken;
                
                if (conditionJObject.ContainsKey("conditional"))
                {
                    if (!ContainsConditionForParameters((JArray) conditionJObject["conditions"], parameters))
                        continue;

                    return true;
                }
                
                // Each leaf is turned into a ParameterInfo once and then compared against every
                // parameter, so the cost is leaves times parameters.
                var info = new ParameterInfo(conditionJObject);
                foreach (var parameter in parameters)
                {
                    if (!info.Equals(parameter))
                        continue;

                    return true;
                }
            }

            return false;
        }

        private static bool ContainsConditionForParameters(JObject conditionsObject, ICollection<ParameterInfo> parameters)
        {
            var conditions = (JArray) conditionsObject["conditions"];
            return ContainsConditionForParameters(conditions, parameters);
        }
        
        /// <summary>
        /// Same recursive search as ContainsConditionForParameters, but for a single parameter.
        /// </summary>
        private static bool ContainsConditionForParameter(RelationData relation, ParameterInfo parameterInfo)
        {
            var conditions = relation.conditions;
            switch (conditions)
            {
                case JObject conditionsObject:
                    return ContainsConditionForParameter(conditionsObject, parameterInfo);
                case JArray conditionsArray:
                    return ContainsConditionForParameter(conditionsArray, parameterInfo);
            }

            return false;
        }
        
        private static bool ContainsConditionForParameter(JArray conditionsArray, ParameterInfo parameterInfo)
        {
            foreach (var jToken in conditionsArray)
            {
                var conditionJObject = (JObject) jToken;
                
                if (conditionJObject.ContainsKey("conditional"))
                {
                    if (!ContainsConditionForParameter((JArray) conditionJObject["conditions"], parameterInfo))
                        continue;

                    return true;
                }
                
                var paramInfo = new ParameterInfo(conditionJObject);
                if (!paramInfo.Equals(parameterInfo))
                    continue;
                
                return true;
            }

            return false;
        }

        private static bool ContainsConditionForParameter(JObject conditionsObject, ParameterInfo parameterInfo)
        {
            var conditions = (JArray) conditionsObject["conditions"];
            return ContainsConditionForParameter(conditions, parameterInfo);
        }

        /// <summary>
        /// Unlike the other dispatchers, this one lists the array case first; both cases share the
        /// same leaf logic.
        /// </summary>
        public static bool ContainsConditionForInteractable(RelationData relationData, string interactableIdentifier)
        {
            var conditions = relationData.conditions;
            switch (conditions)
            {
                case JArray conditionsArray:
                    return ContainsConditionForInteractable(conditionsArray, interactableIdentifier);
                
                case JObject conditionsObject:
                    return ContainsConditionForInteractable(conditionsObject, interactableIdentifier);
                
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the top-level action list is checked; it holds no nesting.
        /// </summary>
        public static bool ContainsActionForInteractable(RelationData relationData, string interactableIdentifier)
        {
            foreach (var action in relationData.actions)
            {
                if (action.interactableIdentifier != interactableIdentifier)
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Conditions are checked first; the actions are scanned only when no condition matches.
        /// </summary>
        public static bool IsInteractablePartOfRelation(this RelationData relationData, string interactableIdentifier)
        {
            return ContainsConditionForInteractable(relationData, interactableIdentifier) ||
                   ContainsActionForInteractable(relationData, interactableIdentifier);
        }

        private static bool ContainsConditionForInteractable(JArray conditionsArray, string interactableIdentifier)
        {
            foreach (var jToken in conditionsArray)
            {
                var conditionJObject = (JObject) jToken;
                
                if (conditionJObject.ContainsKey("conditional"))
                {
                    if (!ContainsConditionForInteractable((JArray) conditionJObject["conditions"], interactableIdentifier))
                        continue;

                    return true;
                }
                
                // The whole condition is deserialized only to read its interactable identifier, so
                // a leaf that fails to deserialize throws even when the identifier alone would be
                // enough.
                var condition = conditionJObject.ToObject<ConditionContent>();
                if (condition.interactableIdentifier != interactableIdentifier)
                    continue;

                return true;
            }

            return false;
        }
        
        private static bool ContainsConditionForInteractable(JObject conditionsObject, string interactableIdentifier)
        {
            return ContainsConditionForInteractable((JArray) conditionsObject["conditions"], interactableIdentifier);
        }
    }
}
