using UnityEngine.Events;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Lever-style provider signalling when its handle reaches either end.
    /// </summary>
    public abstract class HandleInputProvider : OverridableInputProvider<HandleState>
    {
        public UnityEvent onMinEvent;
        public UnityEvent onMaxEvent;
    }
}
