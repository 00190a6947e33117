using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Turns a shader keyword on or off on each listed renderer from a boolean parameter.
    /// </summary>
    public class ParameterToggleMaterialProperty : ParameterComponent<BooleanInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private string _materialProperty = "_EMISSION";
        [SerializeField] private Renderer[] _renderers;
        
        private void OnValidate()
        {
            if (!Application.isPlaying) return;
            OnChangeStateRequest();
        }

        public override void OnChangeStateRequest()
        {
            var newValue = Instance.currentValue;
            UpdateMaterialProperty(newValue);
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            foreach (var value in ParameterEnumValues.DEFAULT_BOOLEAN_VALUES)
            {
                AddEnumValueToJson(json, value);
            }
        }

        private void UpdateMaterialProperty(bool newValue)
        {
            if (newValue)
            {
                foreach (var renderer in _renderers)
                {
                    // Works on per-renderer material instances, so other users of the shared
                    // material keep their keyword state.
                    renderer.material.EnableKeyword(_materialProperty);
                }
            }
            else
            {
                foreach (var renderer in _renderers)
                {
                    renderer.material.DisableKeyword(_materialProperty);
                }
            }
        }
    }
}
