using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Writes an integer parameter to a named shader property on each listed renderer.
    /// </summary>
    public class ParameterSetIntMaterialProperty : ParameterComponent<IntegerInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private string _materialProperty;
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

        private void UpdateMaterialProperty(int newValue)
        {
            foreach (var renderer in _renderers)
            {
                // Uses the per-renderer material instance, as in the float variant.
                renderer.material.SetInt(_materialProperty, newValue);
            }
        }
    }
}
