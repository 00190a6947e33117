using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Echo.Scenario.OutputProviders
{
    /// <summary>
    /// Shows the text of the first range that holds the value, or the out-of-range text otherwise.
    /// </summary>
    public class RangedFloatTextMeshOutputProvider : ParameterOutputProvider<FloatInstance>
    {
        [Header("Range Options")]
        [SerializeField] private string _outOfRangeText;

        [SerializeField] private RangeOverride _onOverride;
        [SerializeField] private RangeData[] _ranges;

        [Header("Graphics")]
        [SerializeField] private TMP_Text _textMesh;
        
        protected override void Awake()
        {
            base.Awake();
            // The out-of-range text is shown before any instance links, so the text mesh never
            // keeps its scene text.
            UpdateTextMesh(_outOfRangeText);
        }

        protected override void OnInstanceValueChanged(FloatInstance instance, ChangeType type)
        {
            // Early exit: no range includes the current value, update to default text.
            if (!TryGetRangeText(instance, out var text))
            {
                text = _outOfRangeText;
            }

            UpdateTextMesh(text);
        }

        protected override void OnOverrideCallback(ParameterComponent<FloatInstance> newComponent)
        {
            base.OnOverrideCallback(newComponent);

            // Inverting both on override and on reset restores the original ranges, because
            // inverting twice is the identity. This holds only if both callbacks are enabled on
            // the same override entry.
            if (_onOverride == RangeOverride.Invert)
                _ranges = _ranges.Select(RangeData.Invert).ToArray();
        }

        protected override void OnResetFromOverrideCallback()
        {
            base.OnResetFromOverrideCallback();

            if (_onOverride == RangeOverride.Invert)
                _ranges = _ranges.Select(RangeData.Invert).ToArray();
        }
        
        private void UpdateTextMesh(string text)
        {
            _textMesh.text = text;
        }
        
        private bool TryGetRangeText(FloatInstance instance, out string text)
        {
            foreach (var range in _ranges)
            {
                if (!range.Contains(instance.currentValue)) 
                    continue;

                text = range.text;
                return true;
            }

            text = null;
            return false;
        }
        
        [Serializable]
        private struct RangeData
        {
            public float min;
            public float max;
            public string text;

            /// <summary>
            /// Both ends are inclusive, so values on a shared boundary go to the earlier range.
            /// </summary>
            public bool Contains(float value) => value >= min && value <= max;
            
            public static RangeData Invert(RangeData data)
            {
                // Invert the values.
                float newMin = -data.min;
                // Example: 2 to 5 becomes -5 to -2; the min and max are swapped after negating so
                // that Contains still works.
                float newMax = -data.max;
                
                // Check which one is higher between the range.
                return new RangeData
                {
                    min = newMin > newMax ? newMax : newMin,
                    max = newMin > newMax ? newMin : newMax,
                    text = data.text
                };
            }
        }
        
        private enum RangeOverride
        {
            DoNothing,
            Invert
        }
    }
}
