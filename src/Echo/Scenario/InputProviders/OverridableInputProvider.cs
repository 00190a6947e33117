namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Adds a way to force the provider's state from a parameter.
    /// </summary>
    public abstract class OverridableInputProvider<T> : ParameterInputProvider
    {
        public abstract void OverrideState(T newValue);
    }
}
