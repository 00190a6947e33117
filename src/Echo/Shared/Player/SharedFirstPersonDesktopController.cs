using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// A shared first person controller for Desktop.
    /// </summary>
    public class SharedFirstPersonDesktopController : SharedPlayerController, IDesktopPlayerController
    {
        /// <summary>
        /// Keeps one input driver and swaps it when controls change at run time.
        /// </summary>
        [Header("References")]
        [SerializeField] private Camera _camera;
        
        [Header("Control Options")]
        [SerializeField] private DesktopPlayerControls _controls;
        [SerializeField] private PlayerInputControlOptions _options;

        private PlayerInputDriver _inputDriver;

        private DesktopPlayerControls _defaultControls;
        private DesktopPlayerControls _runtimeControls;

        /// <summary>
        /// Falls back to the best supported controls before creating the first driver.
        /// </summary>
        private void Start()
        {
            DetermineDefaultControls();
            SetRuntimeControls(_defaultControls);
        }

        // updates the runtime controls if the controls are changed in the inspector during play
        // this is useful for debugging purposes but otherwise serves no other purpose
        private void OnValidate()
        {
            if (!Application.isPlaying) return;
            if (_runtimeControls == _controls) return;
            
            SetRuntimeControls(_controls);
        }
        
        /// <summary>
        /// Update and LateUpdate run before Start has created the driver would fail, and rely on
        /// Create never returning null.
        /// </summary>
        private void Update()
        {
            _inputDriver.OnUpdate(transform);
        }

        private void LateUpdate()
        {
            _inputDriver.OnLateUpdate(transform);
        }

        public void OverrideDesktopControls(DesktopPlayerControls controls)
        {
            if (controls == _runtimeControls) return;

            if (!PlayerInputDriver.HasRequiredDevices(controls))
            {
                Debug.LogWarning($"Controls {controls} does not have required devices. This might cause problems.");
            }
            
            SetRuntimeControls(controls);
        }

        /// <summary>
        /// The old driver must be destroyed first so its action callbacks are removed before the
        /// new one subscribes.
        /// </summary>
        private void SetRuntimeControls(DesktopPlayerControls controls)
        {
            _runtimeControls = controls;
            _inputDriver?.OnDestroy();
            _inputDriver = PlayerInputDriver.Create(controls, _options);
            _inputDriver.OnAwake(transform, _camera);
            _inputDriver.OnEnable();
        }
        
        /// <summary>
        /// Restores the inspector controls, not the fallback chosen at start, even if their devices
        /// are missing.
        /// </summary>
        public void ResetDesktopControls()
        {
            if (_runtimeControls == _controls) return;
            SetRuntimeControls(_controls);
        }

        /// <summary>
        /// Steps down the enum until devices are present; this only ends because NONE reports true
        /// and lies below the others in value order.
        /// </summary>
        private void DetermineDefaultControls()
        {
            _defaultControls = _controls;
            
            // try to determine the current supported controls; downgrade the controls enum to one lower until we find one that is supported
            while (!PlayerInputDriver.HasRequiredDevices(_defaultControls))
            {
                _defaultControls = (DesktopPlayerControls) ((int) _defaultControls - 1);
            }
        }

        public void OverrideMenuAction(InputAction action)
        {
            
        }

        public void ResetMenuAction()
        {
            
        }
    }
}
