using Echo.Scenario;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    // This class is used to identify special values in the database,
    // which are used to control the environment.
    public static class ControlSignal
    {
        /// <summary>
        /// A condition field value equal to this string counts as a control signal.
        /// </summary>
        private const string HELD_CONTROL = "Held";

        /// <summary>
        /// Any conditions value that is neither an object nor an array gives false.
        /// </summary>
        public static bool ContainsControlSignal(RelationData relation)
        {
            switch (relation.conditions)
            {
                case JObject conditionsObject:
                    return ConditionsObjectContainsControlSignal(conditionsObject);
                case JArray conditionsArray:
                    return ConditionsArrayContainsControlSignal(conditionsArray);
            }

            return false;
        }

        private static bool ConditionsObjectContainsControlSignal(JObject conditionsObject)
        {
            // The object form holds its list under a "conditions" key; if that key is missing, the
            // cast gives null and the foreach throws.
            return ConditionsArrayContainsControlSignal((JArray)conditionsObject["conditions"]);
        }

        private static bool ConditionsArrayContainsControlSignal(JArray conditionsArray)
        {
            foreach (JObject condition in conditionsArray)
            {
                // A nested group is searched recursively; a group with no signal moves on to the
                // next sibling.
                if (condition.ContainsKey("conditional"))
                {
                    if (!ConditionsArrayContainsControlSignal((JArray)condition["conditions"])) continue;
                    return true;
                }
                
                var content = condition.ToObject<ConditionContent>();

                if (IsControlSignal(content.fieldValue)) return true;
            }
            
            return false;
        }

        /// <summary>
        /// Only a string token counts; a number or bool with the same text does not match.
        /// </summary>
        public static bool IsControlSignal(JValue value)
        {
            return value.Type == JTokenType.String && value.Value<string>() == HELD_CONTROL;
        }

        public static bool IsControlSignal(string value)
        {
            return value == HELD_CONTROL;
        }
    }
}
