using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    // Used to keep a priority order among many button input providers.
    public class ButtonInputPriorityGroup : MonoBehaviour
    {
        [SerializeField]
        private ButtonInputProvider[] _inputProviders;

        /// <summary>
        /// The provider currently holding priority; null means any provider may claim it.
        /// </summary>
        private ButtonInputProvider _providedWithPriority;

        private void Awake()
        {
            foreach (var provider in _inputProviders)
            {
                // Providers consult this group before invoking any of their events.
                provider.AddToPriorityGroup(this);
            }
        }

        private void OnEnable()
        {
            foreach (var provider in _inputProviders)
            {
                provider.AddReleaseListener(OnButtonReleased);
            }
        }

        private void OnDisable()
        {
            foreach (var provider in _inputProviders)
            {
                provider.RemoveReleaseListener(OnButtonReleased);
            }
        }

        // Returns whether the provider is allowed to invoke commands,
        // and also handles changes to priority leader.
        public bool HasPriority(ButtonInputProvider provider)
        {
            // Priority already given to a provider.
            if (_providedWithPriority != null)
            {
                return provider == _providedWithPriority;
            }
            
            // No other provider has gained priority; grant priority to provider.
            Debug.Log($"Button provider {provider.name} gained focus.");
            
            _providedWithPriority = provider;
            return true;
        }

        /// <summary>
        /// Priority is freed only when every provider in the group reports Released; one release
        /// while another button is still down keeps the current holder.
        /// </summary>
        private void OnButtonReleased()
        {
            foreach (var provider in _inputProviders)
            {
                // Check if any state is either pressed or held.
                if (provider.CurrentState != ButtonState.Released)
                {
                    return;
                }
            }
            
            _providedWithPriority = null;
        }
    }
}
