/*
 * Ties an owner identifier to JSON conditions and a list of condition actions under a relation
 * identifier, with a deep copy and an empty starting value.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    public struct RelationData
    {
        public const string CONDITIONAL_FIELD_NAME = "conditional";
        public const string CONDITIONS_FIELD_NAME = "conditions";
        
        public string relationIdentifier;
        public string ownerIdentifier;
        
        public JToken conditions;
        public List<ConditionActionData> actions;
        
        /// <summary>
        /// conditions is cloned with Json.NET's DeepClone and each action with its own DeepCopy.
        /// Both must be non-null, or the call throws.
        /// </summary>
        public RelationData DeepCopy()
        {
            return new RelationData
            {
                relationIdentifier = relationIdentifier,
                ownerIdentifier = ownerIdentifier,
                conditions = conditions.DeepClone(),
                actions = actions.Select(action => action.DeepCopy()).ToList()
            };
        }

        /// <summary>
        /// Starts with an empty JArray and an empty action list, so DeepCopy works on the result.
        /// </summary>
        public static RelationData CreateDefault(string relationIdentifier, string ownerIdentifier)
        {
            return new RelationData
            {
                relationIdentifier = relationIdentifier,
                ownerIdentifier = ownerIdentifier,
                conditions = new JArray(),
                actions = new List<ConditionActionData>()
            };
        }
    }
}
