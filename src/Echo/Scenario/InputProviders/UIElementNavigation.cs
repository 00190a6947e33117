using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Turns key presses into navigation events; it only reports the neighbour in each direction
    /// and leaves moving the selection to whoever handles the events, except for the first-selected
    /// reset.
    /// </summary>
    public class UIElementNavigation : ElementNavigationInputProvider
    {
        [Header("Options")]
        [SerializeField]
        private GameObject _firstSelectedGameObject;
        
        [Header("Events")]
        [SerializeField]
        private InputAction _navigateUpKey;
        [SerializeField]
        private InputAction _navigateDownKey;
        [SerializeField]
        private InputAction _navigateLeftKey;
        [SerializeField]
        private InputAction _navigateRightKey;

        [Header("Development")]
        [SerializeField]
        private InputAction _resetToFirstSelectedKey;
        [SerializeField]
        private bool _logNavigation;
        
        private void OnEnable()
        {
            // Serialized InputActions begin disabled, so each one must be enabled here or its
            // performed callback never fires.
            _navigateUpKey.Enable();
            _navigateDownKey.Enable();
            _navigateLeftKey.Enable();
            _navigateRightKey.Enable();

            _resetToFirstSelectedKey.Enable();
            
            // Handlers are attached on every enable and detached in OnDisable, so an
            // enable/disable cycle never leaves a second subscription behind.
            _navigateUpKey.performed += OnNavigateUp;
            _navigateDownKey.performed += OnNavigateDown;
            _navigateLeftKey.performed += OnNavigateLeft;
            _navigateRightKey.performed += OnNavigateRight;

            _resetToFirstSelectedKey.performed += OnResetToFirstSelected;

            // With no first-selected object set, nothing is chosen on enable and navigation does
            // nothing until something else selects an object.
            if (_firstSelectedGameObject != null)
            {
                // Deferred by one frame inside the coroutine, not run directly from OnEnable.
                StartCoroutine(NavigateToFirstSelectedRoutine());
            }
        }

        private void OnDisable()
        {
            // Disabled before the handlers are removed, so no callback can arrive halfway through
            // teardown.
            _navigateUpKey.Disable();
            _navigateDownKey.Disable();
            _navigateLeftKey.Disable();
            _navigateRightKey.Disable();

            _resetToFirstSelectedKey.Disable();
            
            _navigateUpKey.performed -= OnNavigateUp;
            _navigateDownKey.performed -= OnNavigateDown;
            _navigateLeftKey.performed -= OnNavigateLeft;
            _navigateRightKey.performed -= OnNavigateRight;

            _resetToFirstSelectedKey.performed -= OnResetToFirstSelected;
            
            // A null argument tells listeners that no object is selected any more.
            Resetting?.Invoke(null);
        }

        /// <summary>
        /// Writes the selection straight to the current EventSystem without raising any navigation
        /// event; it throws if no EventSystem is active.
        /// </summary>
        public override void OverrideState(GameObject newSelectedGameObject)
        {
            EventSystem.current.SetSelectedGameObject(newSelectedGameObject);
        }

        private void OnResetToFirstSelected(InputAction.CallbackContext context)
        {
            NavigateToFirstSelected();
        }

        /// <summary>
        /// The order matters: the selection is set first, so Resetting listeners already see the
        /// first-selected object as current.
        /// </summary>
        private void NavigateToFirstSelected()
        {
            OverrideState(_firstSelectedGameObject);
            Resetting?.Invoke(_firstSelectedGameObject);
        }
        
        /// <summary>
        /// Each direction handler follows the same pattern: stop silently when nothing is selected,
        /// stop with an optional warning when there is no Selectable or no neighbour, and otherwise
        /// raise the event with the neighbour. The EventSystem selection itself is never changed
        /// here.
        /// </summary>
        private void OnNavigateUp(InputAction.CallbackContext context)
        {
            var currentGameObject = EventSystem.current.currentSelectedGameObject;

            // Nothing selected, such as after a null reset, is treated as normal, so it returns
            // without a warning.
            if (currentGameObject == null)
            {
                return;
            }

            var currentSelectable = currentGameObject.GetComponent<Selectable>();

            if (currentSelectable == null)
            {
                if (_logNavigation)
                {
                    Debug.LogWarning("No current selectable object found.");
                }

                return;
            }
            
            // FindSelectableOnUp follows the Selectable's own Navigation settings, so explicit or
            // automatic navigation set on each element decides the result.
            var upSelectable = currentSelectable.FindSelectableOnUp();

            if (upSelectable == null)
            {
                if (_logNavigation)
                {
                    Debug.LogWarning($"No selectable object found above {currentSelectable.gameObject.name}.");
                }

                return;
            }

            if (_logNavigation)
            {
                Debug.Log($"Navigating up from {currentSelectable.gameObject.name} to {upSelectable.gameObject.name}");
            }

            var newGameObject = upSelectable.gameObject;
            // Only the target is reported, so if no listener calls OverrideState the highlighted
            // element stays where it is.
            NavigatingUp?.Invoke(newGameObject);
        }
        
        private void OnNavigateDown(InputAction.CallbackContext context)
        {
            var currentGameObject = EventSystem.current.currentSelectedGameObject;

            if (currentGameObject == null)
            {
                return;
            }

            var currentSelectable = currentGameObject.GetComponent<Selectable>();

            if (currentSelectable == null)
            {
                if (_logNavigation)
                {
                    Debug.LogWarning("No current selectable object found.");
                }

                return;
            }
            
            var downSelectable = currentSelectable.FindSelectableOnDown();

            if (downSelectable == null)
            {
                if (_logNavigation)
                {
                    Debug.LogWarning($"No selectable object found below {currentSelectable.gameObject.name}.");
                }

                return;
            }

            if (_logNavigation)
            {
                Debug.Log($"Navigating down from {currentSelectable.gameObject.name} to {downSelectable.gameObject.name}");
            }

            var newGameObject = downSelectable.gameObject;
            NavigatingDown?.Invoke(newGameObject);
        }

        private void OnNavigateLeft(InputAction.CallbackContext context)
        {
            var currentGameObject = EventSystem.current.currentSelectedGameObject;

            if (currentGameObject == null)
            {
                return;
            }

            var currentSelectable = currentGameObject.GetComponent<Selectable>();

            if (currentSelectable == null)
            {
                if (_logNavigation)
                {
                    Debug.LogWarning("No current selectable object found.");
                }

                return;
            }
            
            var leftSelectable = currentSelectable.FindSelectableOnLeft();

            if (leftSelectable == null)
            {
                if (_logNavigation)
                {
                    Debug.LogWarning($"No selectable object found to the left of {currentSelectable.gameObject.name}.");
                }

                return;
            }

            if (_logNavigation)
            {
                Debug.Log($"Navigating left from {currentSelectable.gameObject.name} to {leftSelectable.gameObject.name}");
            }

            var newGameObject = leftSelectable.gameObject;
            NavigatingLeft?.Invoke(newGameObject);
        }
        
        private void OnNavigateRight(InputAction.CallbackContext context)
        {
            var currentGameObject = EventSystem.current.currentSelectedGameObject;

            if (currentGameObject == null)
            {
                return;
            }

            var currentSelectable = currentGameObject.GetComponent<Selectable>();

            if (currentSelectable == null)
            {
                if (_logNavigation)
                {
                    Debug.LogWarning("No current selectable object found.");
                }

                return;
            }
            
            var rightSelectable = currentSelectable.FindSelectableOnRight();

            if (rightSelectable == null)
            {
                if (_logNavigation)
                {
                    Debug.LogWarning($"No selectable object found to the right of {currentSelectable.gameObject.name}.");
                }

                return;
            }

            if (_logNavigation)
            {
                Debug.Log($"Navigating right from {currentSelectable.gameObject.name} to {rightSelectable.gameObject.name}");
            }

            var newGameObject = rightSelectable.gameObject;
            NavigatingRight?.Invoke(newGameObject);
        }

        /// <summary>
        /// Waits one frame after OnEnable before selecting, giving the EventSystem and other
        /// components time to finish their own enable and Start work.
        /// </summary>
        private IEnumerator NavigateToFirstSelectedRoutine()
        {
            // Setting the selection on the same frame as OnEnable can be undone by setup that is
            // still running.
            yield return null;
            
            if (_logNavigation)
            {
                Debug.Log($"Navigating to first selected game object {_firstSelectedGameObject.name}.");
            }

            NavigateToFirstSelected();
        }
    }
}
