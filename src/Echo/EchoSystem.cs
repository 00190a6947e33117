using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Common base for app systems so they can be looked up and hosted as MonoBehaviours.
    /// </summary>
    public abstract class EchoSystem : MonoBehaviour { }
}
