using UnityEngine.Events;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Two-state toggle with events for switching on and off.
    /// </summary>
    public abstract class ToggleButtonsInputProvider : ParameterInputProvider
    {
        public UnityEvent onOnEvent;
        public UnityEvent onOffEvent;

        public abstract void OverrideState(ToggleState state);
    }
}
