using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Scene object that holds an interactable instance and its parameter components, and describes
    /// them as JSON.
    /// </summary>
    public class InteractableComponent : MonoBehaviour
    {
        public const string TAG_NAME = "Interactable";
        public delegate void InstanceChangedHandler(InteractableInstance oldInstance, InteractableInstance newInstance);
        public event InstanceChangedHandler InstanceChanged;


        [SerializeField]
        private InteractableInstance _instance;
        [SerializeField]
        private ParameterComponentBase[] _parameterComponents;

        public InteractableInstance Instance => _instance;

        public ParameterComponentBase[] ParameterComponents => _parameterComponents;

        // for interactables instantiated with a prefab
        public void SetInstance(InteractableInstance instance)
        {
            // Listeners receive both instances so they can unhook the old one; oldInstance may be
            // null.
            var oldInstance = _instance;
            _instance = instance;

            InstanceChanged?.Invoke(oldInstance, instance);
        }

        /// <summary>
        /// Compact JSON with identity fields plus, per parameter, its title and the fields merged
        /// from instance and component.
        /// </summary>
        public string ToJson()
        {
            var interactable = new JObject
            {
                ["interactableIdentifier"] = _instance.InteractableIdentifier,
                ["referenceId"] = _instance.ReferenceId,
                ["title"] = _instance.Title,
                ["imageFileName"] = _instance.ImageFileName
            };

            var parameters = new JArray();

            foreach (var parameterComponent in _parameterComponents)
            {
                var instance = parameterComponent.GetBaseInstance();

                var parameter = new JObject
                {
                    ["title"] = instance.Title
                };

                var fields = new JObject();
                // The component adds fields after the instance, so it overwrites any keys both
                // set.
                instance.AddFieldsToJson(fields);
                parameterComponent.AddFieldsToJson(fields);
                parameter["fields"] = fields;

                parameters.Add(parameter);
            }
            interactable["parameters"] = parameters;

            return interactable.ToString(Formatting.None);
        }

    }
}
