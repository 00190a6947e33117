using UnityEngine;

namespace Echo.Scenario.OutputProviders
{
    /// <summary>
    /// When the source parameter moves, moves the target by the same fraction of its range, scaled
    /// by where the influencer sits in its range from -1 to 1. Every condition must hold, and the
    /// target must not be busy.
    /// </summary>
    public class FloatParameterSynchronizer : ParameterOutputProvider<FloatInstance>
    {
        [Header("References")]
        [SerializeField] private ParameterComponent<FloatInstance> _target;
        [SerializeField] private ParameterComponent<FloatInstance> _influencer;
        [SerializeField] private ParameterConditionReference[] _conditions;
        
        private float? _lastBaseline;
        private float _lastAppliedValue;
        
        protected override void OnInstanceValueChanged(FloatInstance instance, ChangeType type)
        {
            // Check all conditions are true before proceeding.
            for (int i = 0; i < _conditions.Length; i++)
            {
                if (!_conditions[i].IsTrue())
                    return;
            }
            
            // Keep instance as the influencer, and assign a new variable to the target to aid code readability. 
            var target = _target.Instance;
            
            // Early exit if the target is busy.
            if (target.IsBusyActing)
                return;

            // Calc change percentage.
            float pct = CalculateChangePercentage(instance);
            float targetRange = Mathf.Abs(target.maxValue - target.minValue);
            float multiplier = CalculateNormalizedValue(_influencer.Instance);
            
            // Example: the source moves +10 on a 0 to 100 range, giving 0.1. The target range is
            // 50 and the influencer sits at 75 percent, giving 0.5, so the result is 0.1 × 50 ×
            // 0.5 = 2.5. An influencer at the middle of its range gives 0, and nothing is written.
            float result = pct * targetRange * multiplier;
            if (result == 0)
                return;
            
            // The write is tagged SCENARIO_VALUE, not USER_VALUE, so the target's own providers
            // see it as a scenario change.
            target.LoadValue(new Newtonsoft.Json.Linq.JValue(target.currentValue + result), ChangeType.SCENARIO_VALUE);
        }

        private float CalculateChangePercentage(FloatInstance instance)
        {
            var currentValue = instance.currentValue;
            var lastValue = (float)instance.GetLastValueAfterEvaluation().Value;
            if (_lastBaseline != lastValue)
            {
                _lastBaseline = lastValue;
                _lastAppliedValue = lastValue;
            }
            float previousValue = _lastAppliedValue;
            _lastAppliedValue = currentValue;
                
            // Compares against the value last applied since the most recent evaluation, so
            // repeated changes between evaluations each apply only their own step.
            // A min equal to max divides by zero.
            return (currentValue - previousValue) / Mathf.Abs(instance.maxValue - instance.minValue);
        }

        private float CalculateNormalizedValue(FloatInstance instance)
        {
            float currentValue = instance.currentValue;
            float minValue = instance.minValue;
            float maxValue = instance.maxValue;
            
            // Normalize the current value to a range of -1 to 1
            return Map(currentValue, minValue, maxValue, -1, 1);
        }

        private static float Map(float value, float min, float max, float newMin, float newMax)
        {
            // Linear remap. A value of 0 on a 0 to 10 range mapped to -1 to 1 gives -1, and 5
            // gives 0. An equal min and max divides by zero.
            return (value - min) / (max - min) * (newMax - newMin) + newMin;
        }
    }
}
