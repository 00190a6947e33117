using UnityEngine;
using UnityEngine.Events;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Knob reporting a continuous value and the angles it can snap to.
    /// </summary>
    public abstract class RotaryKnobInputProvider : OverridableInputProvider<float>
    {
        [Header("Events")]
        
        public RotaryKnobEvent onUpdate;
        
        [System.Serializable]
        public class RotaryKnobEvent : UnityEvent<float>
        {
        }

        public abstract float[] GetAngleSnapValues();
    }
}
