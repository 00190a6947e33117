using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Shows or hides GameObjects from a boolean parameter, either one group alone or two groups
    /// kept opposite.
    /// </summary>
    public class ParameterToggleGameObjects : ParameterComponent<BooleanInstance>
    {
        private enum ToggleMode
        {
            [InspectorName("Toggle Active State")]
            ToggleActiveState,
            [InspectorName("Toggle Game Objects")]
            ToggleGameObjects,
        }
        
        [Header("Graphic Values")]
        [SerializeField] private ToggleMode _toggleMode;
        [SerializeField] private GameObject[] _onGameObjects;
        [SerializeField] private GameObject[] _offGameObjects;

        private void OnValidate()
        {
            // Inspector edits reapply the value only in play mode and only once the instance is
            // linked to a controller.
            if (Application.isPlaying && Instance.Controller != ParameterController.UNDETIRMINED)
            {
                OnChangeStateRequest();
            }
        }

        public override void OnChangeStateRequest()
        {
            var newValue = Instance.currentValue;
            UpdateGameObjects(newValue);
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            foreach (var value in ParameterEnumValues.DEFAULT_BOOLEAN_VALUES)
            {
                AddEnumValueToJson(json, value);
            }
        }

        private void UpdateGameObjects(bool newValue)
        {
            switch (_toggleMode)
            {
                case ToggleMode.ToggleActiveState:
                    ToggleActiveState(newValue);
                    break;
                case ToggleMode.ToggleGameObjects:
                    ToggleGameObjects(newValue);
                    break;
            }
        }

        /// <summary>
        /// In this mode only the "on" group is used; the "off" list is ignored.
        /// </summary>
        private void ToggleActiveState(bool value)
        {
            foreach (var go in _onGameObjects)
            {
                go.SetActive(value);
            }
        }
        
        /// <summary>
        /// The "on" objects follow the value and the "off" objects take its inverse, so the two
        /// groups never show together.
        /// </summary>
        private void ToggleGameObjects(bool value)
        {
            foreach (var go in _onGameObjects)
            {
                go.SetActive(value);
            }

            foreach (var go in _offGameObjects)
            {
                go.SetActive(!value);
            }
        }
    }
}
