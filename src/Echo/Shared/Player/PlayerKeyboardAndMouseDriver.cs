using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Keyboard movement plus mouse look, moving a CharacterController and pitching the camera.
    /// </summary>
    public class PlayerKeyboardAndMouseDriver : PlayerInputDriver
    {
        private CharacterController _characterController;
        private Transform _cameraTransform;
        
        private Vector2 _moveInput;
        private Vector2 _lookInput;
        
        private Vector3 _currentMovement = Vector3.zero;
        private bool isMoving;
        private float _verticalRotation;

        public PlayerKeyboardAndMouseDriver(PlayerInputControlOptions options) : base(options) { }
        
        /// <summary>
        /// Subscriptions made here must be removed in OnDestroy, because the actions outlive this
        /// driver when controls are swapped.
        /// </summary>
        public override void OnAwake(Transform transform, Camera camera)
        {
            _cameraTransform = camera.transform;
            _characterController = transform.gameObject.GetComponent<CharacterController>();

            options.moveAction.action.performed += UpdateMoveInput;
            options.moveAction.action.canceled += CancelMoveInput;
            
            options.lookAction.action.performed += UpdateLookInput;
            options.lookAction.action.canceled += CancelLookInput;
            
            // Clears any camera pitch from a previous driver so it agrees with _verticalRotation,
            // which starts at zero.
            _cameraTransform.localRotation = Quaternion.identity;
        }

        public override void OnEnable()
        {
            base.OnEnable();
            
            options.moveAction.action.Enable();
            options.lookAction.action.Enable();
            options.jumpAction.action.Enable();
            options.sprintAction.action.Enable();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            
            options.moveAction.action.Disable();
            options.lookAction.action.Disable();
            options.jumpAction.action.Disable();
            options.sprintAction.action.Disable();
        }

        public override void OnUpdate(Transform transform)
        {
            Move(transform);
            Look(transform);
        }

        public override void OnLateUpdate(Transform transform) { }
        public override void OnDestroy()
        {
            base.OnDestroy();
            
            options.moveAction.action.performed -= UpdateMoveInput;
            options.moveAction.action.canceled -= CancelMoveInput;
            
            options.lookAction.action.performed -= UpdateLookInput;
            options.lookAction.action.canceled -= CancelLookInput;
        }
        
        private void Move(Transform transform)
        {
            // Any sprint value above zero applies the full multiplier; at defaults 1.5 times 2
            // gives 3 units per second.
            var sprintMultiplier = options.sprintAction.action.ReadValue<float>() > 0 ? options.sprintMultiplier : 1.0f;
            var zMove = _moveInput.y * options.movementSpeed * sprintMultiplier;
            var xMove = _moveInput.x * options.movementSpeed * sprintMultiplier;
            
            Vector3 move = new Vector3(xMove, 0, zMove);
            // Input is turned into world space by the body yaw, so forward follows where the
            // player faces.
            move = transform.rotation * move;

            // Must run before Move so the vertical velocity this frame is included.
            Jump();

            _currentMovement.x = move.x;
            _currentMovement.z = move.z;

            _characterController.Move(_currentMovement * Time.deltaTime);
            isMoving = _moveInput.y != 0 || _moveInput.x != 0;
        }

        /// <summary>
        /// While grounded, a small downward speed keeps the controller in contact so isGrounded
        /// stays true on the next frame.
        /// </summary>
        private void Jump()
        {
            // Freeze vertical movement if the character is grounded
            if (_characterController.isGrounded)
            {
                _currentMovement.y = -0.5f; // Reset Y movement to counteract gravity
                
                if (options.jumpAction.action.triggered)
                {
                    _currentMovement.y = options.jumpPower; // Jump movement
                }
            }
            else
            {
                _currentMovement.y -= options.gravity * Time.deltaTime; // Continue falling when airborne
            }
        }

        private void Look(Transform transform)
        {
            // Mouse delta is used per frame without deltaTime, since it already measures motion
            // for that frame.
            var horizontalLook = _lookInput.x * options.lookSensitivity;
            transform.Rotate(0, horizontalLook, 0);
            
            // Yaw turns the body and pitch only the camera, so movement never tilts upward.
            _verticalRotation -= _lookInput.y * options.lookSensitivity;
            _verticalRotation = Mathf.Clamp(_verticalRotation, -options.lookVerticalLimit, options.lookVerticalLimit);
            _cameraTransform.localRotation = Quaternion.Euler(_verticalRotation, 0, 0);
        }
        
        private void UpdateMoveInput(InputAction.CallbackContext context)
        {
            _moveInput = context.ReadValue<Vector2>();
        }
        
        private void CancelMoveInput(InputAction.CallbackContext context)
        {
            _moveInput = Vector2.zero;
        }

        private void UpdateLookInput(InputAction.CallbackContext context)
        {
            _lookInput = context.ReadValue<Vector2>();
        }
        
        private void CancelLookInput(InputAction.CallbackContext context)
        {
            _lookInput = Vector2.zero;
        }
    }
}
