using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Echo.Shared.XR
{
    /// <summary>
    /// Turns the four face buttons into press events, firing once per press instead of once per
    /// frame while a button is held.
    /// </summary>
    public class XRControllerInputProvider : MonoBehaviour
    {
        [System.Serializable]
        private struct ButtonInput
        {
            public InputActionProperty actionProperty;
            
            public UnityEvent onPressedEvent;
            [HideInInspector] public bool isPressed;
        }
        
        [Header("Button Inputs")]
        [SerializeField] private ButtonInput _primaryButtonLeft;
        [SerializeField] private ButtonInput _secondaryButtonLeft;
        [SerializeField] private ButtonInput _primaryButtonRight;
        [SerializeField] private ButtonInput _secondaryButtonRight;
        
        private void Update()
        {
            CheckButtonPress(ref _primaryButtonLeft);
            CheckButtonPress(ref _secondaryButtonLeft);
            CheckButtonPress(ref _primaryButtonRight);
            CheckButtonPress(ref _secondaryButtonRight);
        }

        /// <summary>
        /// Passed by ref because ButtonInput is a struct; a copy would lose the isPressed latch and
        /// fire every frame.
        /// </summary>
        private void CheckButtonPress(ref ButtonInput buttonInput)
        {
            if (buttonInput.actionProperty.action == null) return;
            
            var pressValue = buttonInput.actionProperty.action.ReadValue<float>();
            // Only a full 1 counts as pressed and only an exact 0 releases, so partial analog
            // values between them leave the latch unchanged.
            if (pressValue == 1 && !buttonInput.isPressed)
            {
                buttonInput.onPressedEvent.Invoke();
                buttonInput.isPressed = true;
                return;
            }

            if (pressValue == 0 && buttonInput.isPressed)
            {
                buttonInput.isPressed = false;
            }
        }
    }
}
