/*
 * Forwards an Input System action's phases to the inherited button events: started raises press,
 * performed raises held, and canceled raises release. Handlers are attached on enable and detached
 * on disable.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Scenario.InputProviders
{
    public class DeviceButtonInputProvider : ButtonInputProvider
    {
        /// <summary>
        /// Set in the inspector; OnEnable uses it without a null check.
        /// </summary>
        [SerializeField] 
        private InputAction _inputAction;

        private void OnEnable()
        {
            // Subscribing before Enable means the first phase change already reaches these
            // handlers.
            _inputAction.started += OnButtonPressed;
            _inputAction.performed += OnButtonHeld;
            _inputAction.canceled += OnButtonReleased;
            
            _inputAction.Enable();
        }

        private void OnDisable()
        {
            // Disabling first cancels an ongoing press through these handlers, so the button is
            // released and frees its priority group.
            _inputAction.Disable();
            
            // Removing each handler stops repeated enable cycles from raising events twice.
            _inputAction.started -= OnButtonPressed;
            _inputAction.performed -= OnButtonHeld;
            _inputAction.canceled -= OnButtonReleased;
        }

        private void OnButtonPressed(InputAction.CallbackContext context)
        {
            InvokePressEvent();
        }

        /// <summary>
        /// When performed fires depends on the action's interactions, so the held timing comes from
        /// how the action is set up.
        /// </summary>
        private void OnButtonHeld(InputAction.CallbackContext context)
        {
            InvokeHeldEvent();
        }

        private void OnButtonReleased(InputAction.CallbackContext context)
        {
            InvokeReleaseEvent();
        }
    }
}
