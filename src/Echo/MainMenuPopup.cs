/*
 * Opens or closes this popup when a bound input action fires, but only while the menu button
 * object is active in the hierarchy. _inMenu records which way the last toggle went.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo
{
    public class MainMenuPopup : Popup
    {
        [SerializeField] private InputActionProperty menuAction;
        [SerializeField] private GameObject menuButtonObject;

        private bool _inMenu;

        /// <summary>
        /// Enabling and subscribing here, undone in OnDisable, keeps the handler attached once per
        /// enable.
        /// </summary>
        private void OnEnable()
        {
            menuAction.action.Enable();
            menuAction.action.performed += OnMenuActionPerformed;
        }

        private void OnDisable()
        {
            menuAction.action.performed -= OnMenuActionPerformed;
            menuAction.action.Disable();
        }

        private void OnMenuActionPerformed(InputAction.CallbackContext context)
        {
            if (menuButtonObject.activeInHierarchy)
            {
                if (_inMenu)
                {
                    Close();
                    _inMenu = false;
                }
                else
                {
                    Open();
                    _inMenu = true;
                }
            }
        }
    }
}
