/*
 * Describes one change to a parameter field: which scenario instance, owner actor, interactable,
 * parameter and field, the change type and the new JSON value.
 */
using Echo.Shared;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;

namespace Echo.Scenario
{
    public struct ChangeInfo
    {
        public int scenarioInstanceIndex;
        public int ownerActorNumber;
        public string interactableIdentifier;
        public string parameterTitle;
        public string fieldName;
        public ChangeType changeType;
        public JToken value;
        
        /// <summary>
        /// All four references must be set: identifier, parameter title and field name non-empty,
        /// and value non-null. The numeric fields and changeType are not checked, so index 0 and
        /// actor 0 are accepted.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(interactableIdentifier))
            {
                return false;
            }
            if (string.IsNullOrEmpty(parameterTitle))
            {
                return false;
            }
            if (string.IsNullOrEmpty(fieldName))
            {
                return false;
            }
            if (value == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Placeholder order differs from field order: changeType comes before fieldName.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Change Info: scenarioInstance: {0},  owner: {1}, interactable:{2}, parameter:{3}, type: {4}, field:{5}, Value:{6}",
                scenarioInstanceIndex, ownerActorNumber, interactableIdentifier, parameterTitle, changeType, fieldName, value);
        }
    }
}
