using UnityEngine;
using UnityEngine.Events;

namespace Echo
{
    /// <summary>
    /// Exposes enable and disable as inspector events.
    /// </summary>
    public class EnableEventListener : MonoBehaviour
    {
        public UnityEvent Enabled;
        public UnityEvent Disabled;

        private void OnEnable()
        {
            Enabled.Invoke();
        }

        private void OnDisable()
        {
            Disabled.Invoke();
        }
    }
}
