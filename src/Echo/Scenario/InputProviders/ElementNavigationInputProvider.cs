using System;
using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Navigation provider whose overridable state is a selected GameObject; callbacks receive the
    /// object involved.
    /// </summary>
    public abstract class ElementNavigationInputProvider : OverridableInputProvider<GameObject>
    {
        public Action<GameObject> Resetting;
        public Action<GameObject> NavigatingUp;
        public Action<GameObject> NavigatingDown;
        public Action<GameObject> NavigatingLeft;
        public Action<GameObject> NavigatingRight;
    }
}
