using TMPro;
using UnityEngine;

namespace Echo.Scenario.OutputProviders
{
    /// <summary>
    /// Shows the float as formatted text, with optional fixed strings at min and max.
    /// </summary>
    public class FloatTextMeshOutputProvider : ParameterOutputProvider<FloatInstance>
    {
        [Header("Formatting Options")]
        [SerializeField] private FloatTextOptions _options;

        [Header("Replacement Options")]
        [SerializeField] private bool _replaceNumberAtMaxValue;
        [SerializeField] private string _maxNumberReplacement;
        
        [SerializeField] private bool _replaceNumberAtMinValue;
        [SerializeField] private string _minNumberReplacement;
        
        [Header("Graphics")]
        [SerializeField] private TMP_Text _textMesh;

        protected override void OnInitialize(FloatInstance instance)
        {
            base.OnInitialize(instance);
            
            string text = GetTextValue(instance);
            UpdateTextMesh(text);
        }

        protected override void OnInstanceValueChanged(FloatInstance instance, ChangeType type)
        {
            string text = GetTextValue(instance);
            UpdateTextMesh(text);
        }

        private void UpdateTextMesh(string text)
        {
            _textMesh.text = text;
        }

        private string GetTextValue(FloatInstance instance)
        {
            float currentValue = instance.currentValue;
            float maxValue = instance.maxValue;
            float minValue = instance.minValue;
            
            // Max is checked first, so when min equals max and both replacements are on, the max
            // text wins.
            if (_replaceNumberAtMaxValue && currentValue.CompareFloatValues(maxValue, ComparisonOperator.EQUALS))
                return _maxNumberReplacement;
               
            if (_replaceNumberAtMinValue && currentValue.CompareFloatValues(minValue, ComparisonOperator.EQUALS))
                return _minNumberReplacement;

            return currentValue.GetFloatText(_options);
        }
    }
}
