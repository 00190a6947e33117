using UnityEngine;

namespace Echo.Shared {
    /// <summary>
    /// Any method taking and returning one float fits this delegate.
    /// </summary>
    public delegate float EasingFunction(float percentage);
}
