using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Common base so providers can be referenced as one type.
    /// </summary>
    public abstract class ParameterInputProvider : MonoBehaviour
    {
    }
}
