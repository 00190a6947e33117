using Echo.Scenario.Constraints;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// One parameter component per GameObject, because constraints are collected with GetComponents
    /// on the same object.
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class ParameterComponentBase : MonoBehaviour
    {
        public const string INSTANCE_FIELD_NAME = "_instance";
        public const string SCALING_METHOD_FIELD_NAME = "_scalingMethod";
        public const string SPRITE_RETRIEVAL_METHOD_FIELD_NAME = "_spriteRetrieval";
        public const string VIDEO_RETRIEVAL_METHOD_FIELD_NAME = "_videoRetrieval";

        private ParameterConstraint[] _constraints;
        private ParameterController _controller;

        public abstract ParameterInstance GetBaseInstance();
        public abstract void SetInstance(ParameterInstance instance);
        public abstract void ResetInstance();

        public abstract void OnChangeStateRequest();
        public virtual void OnPause()
        {
        }
        public virtual void OnContinue()
        {
        }
        public virtual void OnStop()
        {
        }

        // --------------------------------------------------
        // Input
        // --------------------------------------------------
        public virtual void AddFieldsToJson(JObject json)
        {
            // Defaults that subclasses overwrite, for example generatesUserValues for sensors and
            // buttons.
            json["mediaUsage"] = 0;
            json["generatesUserValues"] = false;
        }

        protected void AddWildcardToJson(JObject json, string key, JToken value)
        {
            if (!json.ContainsKey("wildcards"))
            {
                json["wildcards"] = new JObject();
            }

            json["wildcards"][key] = value;
        }

        protected void AddEnumValueToJson(JObject json, JToken value)
        {
            if (!json.ContainsKey("enumvalues"))
            {
                json["enumvalues"] = new JArray();
            }

            var enumValues = json["enumvalues"] as JArray;
            enumValues.Add(value);
        }

        protected void AddKeyValuePairToJson(JObject json, string key, JToken value)
        {
            if (!json.ContainsKey("keyvaluepairs"))
            {
                json["keyvaluepairs"] = new JObject();
            }

            json["keyvaluepairs"][key] = value;
        }

        public virtual void OnLinkedToInstance(ParameterController controller)
        {
            _controller = controller;
            // Constraints are collected only here; the unlink and constraint methods below would
            // fail on a null array if called before linking.
            _constraints = GetComponents<ParameterConstraint>();

            foreach (var constraint in _constraints)
            {
                constraint.OnLinkedToComponent(this);
            }
        }

        public virtual void OnBeforeUnlinkFromInstance()
        {
            foreach (var constraint in _constraints)
            {
                constraint.OnBeforeUnlinkFromComponent(this);
            }
        }

        public void ClearConstraint()
        {
            // Under guide control constraints are not applied at all.
            if (_controller == ParameterController.GUIDE)
            {
                return;
            }

            foreach (var constraint in _constraints)
            {
                if (!constraint.IsActive)
                {
                    continue;
                }

                constraint.Remove(this);
            }
        }

        public void UpdateConstraint()
        {
            if (_controller == ParameterController.GUIDE)
            {
                return;
            }

            foreach (var constraint in _constraints)
            {
                constraint.OnValueUpdate(this);
            }
        }

        /// <summary>
        /// True if at least one constraint reports it evaluated; every constraint is run, none are
        /// skipped.
        /// </summary>
        public bool EvaluateConstraint()
        {
            if (_controller == ParameterController.GUIDE)
            {
                return false;
            }

            var wasEvaluated = false;

            foreach (var constraint in _constraints)
            {
                if (constraint.Evaluate(this))
                {
                    wasEvaluated = true;
                }
            }

            return wasEvaluated;
        }
    }
}
