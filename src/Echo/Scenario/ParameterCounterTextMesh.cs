using System.Globalization;
using TMPro;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Shows a float value as text, throttled to a set number of updates per second.
    /// </summary>
    public class ParameterCounterTextMesh : ParameterComponent<FloatInstance>
    {
        [Header("Graphic Values")]
        [SerializeField]
        private bool _useCustomStringFormat;
        [SerializeField]
        private string _customStringFormat;
        [SerializeField]
        private float _decimals;
        [SerializeField]
        private bool _removeDecimalDot;
        [SerializeField]
        private bool _replaceNumberAtMaxValue;
        [SerializeField]
        private string _maxNumberReplacement;
        [SerializeField]
        private bool _replaceNumberAtMinValue;
        [SerializeField]
        private string _minNumberReplacement;

        [SerializeField]
        private TMP_Text _textMesh;
        [SerializeField]
        [Min(0.1f)]
        [Tooltip("The number of times per second the text will be updated.")]
        private float _updateFrequency = 1f;

        private string _nextTextUpdate;
        private float _timeSinceLastUpdate;
        private float _updateTime;

        private void Awake()
        {
            SetUpdateTime();
        }

        private void Start()
        {
            // Shows 0 until the first change, or the min/max replacement if 0 matches that bound.
            SetNextTextUpdate(0f);
            UpdateTextMesh();
        }

        private void OnValidate()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            SetUpdateTime();
            OnChangeStateRequest();
            UpdateTextMesh();
        }

        private void Update()
        {
            // Text waits on the instance; a new value is shown on the next tick, not at once.
            if (!Instance.IsUpdateReady)
            {
                return;
            }

            _timeSinceLastUpdate += Time.deltaTime;

            if (_timeSinceLastUpdate < _updateTime)
            {
                return;
            }

            _timeSinceLastUpdate = 0f;
            UpdateTextMesh();
        }

        public override void OnChangeStateRequest()
        {
            SetNextTextUpdate(Instance.currentValue);
        }

        private void SetUpdateTime()
        {
            // Seconds between updates; for example 4 per second gives 0.25 s.
            _updateTime = 1f / _updateFrequency;
        }

        private void UpdateTextMesh()
        {
            _textMesh.text = _nextTextUpdate;
        }

        private void SetNextTextUpdate(float newValue)
        {
            // Max is checked first, so if min equals max the max replacement wins.
            if (_replaceNumberAtMaxValue && ParameterUtility.CompareFloatValues(newValue, Instance.maxValue, ComparisonOperator.EQUALS))
            {
                _nextTextUpdate = _maxNumberReplacement;
                return;
            }

            if (_replaceNumberAtMinValue && ParameterUtility.CompareFloatValues(newValue, Instance.minValue, ComparisonOperator.EQUALS))
            {
                _nextTextUpdate = _minNumberReplacement;
                return;
            }

            _nextTextUpdate = ConvertValueToText(newValue);
        }

        private string ConvertValueToText(float value)
        {
            if (_useCustomStringFormat)
            {
                return value.ToString(_customStringFormat, CultureInfo.InvariantCulture);
            }

            // For example 2 decimals gives "F2", 3.14159 becomes "3.14", or "314" with the dot
            // removed.
            var format = $"F{_decimals}";
            var formattedValue = value.ToString(format, CultureInfo.InvariantCulture);
            if (_removeDecimalDot)
            {
                formattedValue = formattedValue.Replace(".", "");
            }

            return formattedValue;
        }
    }
}
