/*
 * Identifies one parameter by its interactable's identifier, which must parse as a GUID, and by
 * the parameter's title. Equality and hashing both rest on a cached hash of the parsed GUID and
 * the title, so dictionaries and sets key on this pair. The other constructors only pull the same
 * two values from condition, action, cancelation, change or JSON data.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    [Serializable]
    public struct ParameterInfo : IEquatable<ParameterInfo>
    {
        public string interactableIdentifier;
        public string parameterTitle;

        private int _internalHashCode;

        public ParameterInfo(string interactableIdentifier, string parameterTitle)
        {
            this.interactableIdentifier = interactableIdentifier;
            this.parameterTitle = parameterTitle;
            // Guid.Parse throws if the identifier is not a GUID. Parsing also makes different
            // spellings of the same GUID, such as upper and lower case, hash alike.
            _internalHashCode = HashCode.Combine(Guid.Parse(interactableIdentifier), parameterTitle);
        }

        public ParameterInfo(ConditionContent conditionContent) : this(conditionContent.interactableIdentifier,
            conditionContent.parameterTitle)
        {
        }

        public ParameterInfo(global::Echo.Scenario.ConditionActionData conditionActionData) : this(
            conditionActionData.interactableIdentifier, conditionActionData.parameterTitle)
        {
        }

        public ParameterInfo(global::Echo.Scenario.ChangeCancelationInfo changeCancelationInfo) : this(
            changeCancelationInfo.interactableIdentifier, changeCancelationInfo.parameterTitle)
        {
        }

        public ParameterInfo(ChangeInfo changeInfo) : this(changeInfo.interactableIdentifier, changeInfo.parameterTitle)
        {
        }

        public ParameterInfo(JObject jObject)
        {
            if (jObject.TryGetValue("interactableIdentifier", out JToken identifier) &&
                jObject.TryGetValue("parameterTitle", out JToken title))
            {
                interactableIdentifier = identifier.Value<string>();
                parameterTitle = title.Value<string>();
                _internalHashCode = HashCode.Combine(Guid.Parse(interactableIdentifier), parameterTitle);
            }
            else
            {
                // If either key is missing, both values stay null and the hash is 0.
                interactableIdentifier = null;
                parameterTitle = null;
                _internalHashCode = 0;
            }
        }

        public bool Equals(ParameterInfo other)
        {
            // Two infos count as equal when their hash codes match.
            return GetHashCode() == other.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is ParameterInfo other && Equals(other);
        }

        public override int GetHashCode()
        {
            // A null or empty part always hashes to 0.
            if (string.IsNullOrEmpty(interactableIdentifier) || string.IsNullOrEmpty(parameterTitle))
                return 0;

            // A cached 0 means the hash is not yet computed, as in a default-initialized value.
            // The cache written here stays only in this copy of the struct.
            if (_internalHashCode == 0)
            {
                _internalHashCode = HashCode.Combine(Guid.Parse(interactableIdentifier), parameterTitle);
            }

            return _internalHashCode;
        }

        public override string ToString()
        {
            return $"[{interactableIdentifier}, {parameterTitle}]";
        }
    }
}
