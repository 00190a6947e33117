namespace Echo.Scenario
{
    /// <summary>
    /// Composite that shares one string instance among several child components.
    /// </summary>
    public class ParameterStringComposite : ParameterComponentComposite<StringInstance>
    {
    }
}
