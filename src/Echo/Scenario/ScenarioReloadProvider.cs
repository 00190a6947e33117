using Echo.Shared;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;

namespace Echo.Scenario
{
    /// <summary>
    /// Asks the scenario data provider to reload the scenario when the configured input fires, or
    /// from the context menu.
    /// </summary>
    public class ScenarioReloadProvider : MonoBehaviour
    {
        [SerializeField] private InputAction _inputAction;

        IScenarioDataProvider _provider;

        private void OnEnable()
        {
            _inputAction.Enable();
            // The action is enabled and subscribed only while this component is enabled, so
            // disabling it stops reloads from input.
            _inputAction.performed += OnInputActionPerformed;
        }

        private void OnDisable()
        {
            _inputAction.performed -= OnInputActionPerformed;
            _inputAction.Disable();
        }

        [ContextMenu("Request")]
        public void Request()
        {
            if (!TryRetrieveProvider())
            {
                Debug.LogError($"Failed to retrieve provider when trying to trigger scenario reload.");
                return;
            }

            // Reload requests are silently dropped while the provider disallows interaction with
            // the scenario.
            if (!_provider.CanInteractWithScenario())
            {
                return;
            }

            _provider.RequestReload();
        }

        /// <summary>
        /// The provider is looked up once and cached; a failed lookup is retried on the next
        /// request.
        /// </summary>
        private bool TryRetrieveProvider()
        {
            if (_provider == null)
            {
                _provider = TaggedGameObjects.Provider.GetComponent<IScenarioDataProvider>(true);
            }

            return _provider != null;
        }

        private void OnInputActionPerformed(InputAction.CallbackContext context)
        {
            Request();
        }
    }
}
