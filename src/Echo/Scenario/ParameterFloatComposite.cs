namespace Echo.Scenario
{
    /// <summary>
    /// Composite that shares one float instance among several child components.
    /// </summary>
    public class ParameterFloatComposite : ParameterComponentComposite<FloatInstance>
    {
    }
}
