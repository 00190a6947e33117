using System;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    public struct ConditionActionData
    {
        public string interactableTitle;
        public string interactableIdentifier;
        public string parameterTitle;
        
        public int progressType;
        
        public float duration;
        public float delay;
        public float speed;

        public bool updatesDefaultBehaviour;
        public float fallbackDuration;
        public JValue newEndValue;

        /// <summary>
        /// Returns fallbackDuration unless newEndValue is a float accepted by IsBooleanFloat, in
        /// which case it returns 0.
        /// </summary>
        public float GetRuntimeFallbackDuration()
        {
            // Integer, string and other token types always use the configured fallback duration.
            if (newEndValue.Type != JTokenType.Float)
            {
                return fallbackDuration;
            }
            if (!ParameterWildcards.IsBooleanFloat(newEndValue.Value<float>()))
            {
                return fallbackDuration;
            }
            
            // As the target value is 0 or 1, the fallback duration is always 0
            // When a boolean is going to 1, it shouldn't have to be sped up, and
            // when a boolean is going to 0, it would go as fast in reverse
            return 0;
        }

        /// <summary>
        /// Copies every field and wraps newEndValue in a new JValue, so changing the copy's value
        /// leaves the original unchanged.
        /// </summary>
        public ConditionActionData DeepCopy()
        {
            return new ConditionActionData
            {
                interactableTitle = interactableTitle,
                interactableIdentifier = interactableIdentifier,
                parameterTitle = parameterTitle,
                progressType = progressType,
                duration = duration,
                delay = delay,
                speed = speed,
                updatesDefaultBehaviour = updatesDefaultBehaviour,
                fallbackDuration = fallbackDuration,
                newEndValue = new JValue(newEndValue)
            };
        }
        
        public override string ToString()
        {
            return string.Format("identifier: {0}, title: {1}, duration: {2}, delay: {3}, speed: {4}, newEndValue: {5}",
                interactableIdentifier, parameterTitle, duration, delay, speed, newEndValue);
        }
    }
}
