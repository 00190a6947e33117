using System;
using Echo.Shared;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    /// <summary>
    /// A relation that contains the raw data of the conditions.
    /// Can be used to fetch specific condition or action data, or to evaluate
    /// if the conditions are met.
    /// </summary>
    [Serializable]
    public class RawRelationData
    {
        public RawConditionData[] conditions;
        public RawActionData[] actions;
    }

    public static class RawRelationDataExtensions
    {
        /// <summary>
        /// All conditions must hold (logical AND); the first failing one stops evaluation, and an
        /// empty conditions array yields true.
        /// </summary>
        public static bool EvaluateConditions(this RawRelationData relation, IScenarioDataProvider provider)
        {
            foreach (RawConditionData condition in relation.conditions)
            {
                string id = condition.parameter.interactableIdentifier;
                string title = condition.parameter.parameterTitle;
                ComparisonOperator comparison = condition.comparison;
                JValue value = condition.value.ParseToParameterDataType(condition.dataType);

                if (!provider.CompareToScenarioValue(id, title, comparison, value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True if any one condition value is a control signal.
        /// </summary>
        public static bool ContainsControlSignal(this RawRelationData relation)
        {
            foreach (RawConditionData condition in relation.conditions)
            {
                if (ControlSignal.IsControlSignal(condition.value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts a raw action into a speed-based action with no delay and a 1 second fallback
        /// duration; the interactable title is left empty.
        /// </summary>
        public static ConditionActionData ToConditionActionData(this RawActionData actionData)
        {
            string id = actionData.parameter.interactableIdentifier;
            string title = actionData.parameter.parameterTitle;
            JValue value = actionData.newValue.ParseToParameterDataType(actionData.dataType);

            return new ConditionActionData
            {
                interactableTitle = string.Empty,
                interactableIdentifier = id,
                parameterTitle = title,
                progressType = (int)ParameterProgressType.SPEED_BASED,
                duration = actionData.duration,
                delay = 0,
                speed = actionData.speed,
                updatesDefaultBehaviour = true,
                fallbackDuration = 1.0f,
                newEndValue = value
            };
        }
    }
}
