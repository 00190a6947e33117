using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Writes a float parameter to a named shader property on each listed renderer.
    /// </summary>
    public class ParameterSetFloatMaterialProperty : ParameterComponent<FloatInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private string _materialProperty;
        [SerializeField] private Renderer[] _renderers;
        
        /// <summary>
        /// Lets Inspector edits during play mode reapply the current value at once.
        /// </summary>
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

        private void UpdateMaterialProperty(float newValue)
        {
            foreach (var renderer in _renderers)
            {
                // Renderer.material gives a per-renderer material instance, so shared materials
                // are left unchanged.
                renderer.material.SetFloat(_materialProperty, newValue);
            }
        }
    }
}
