using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Keyboard only, where left and right both strafe and turn the body.
    /// </summary>
    public class PlayerKeyboardDriver : PlayerInputDriver
    {
        private Vector2 _moveInput;
        private Vector3 _currentMovement = Vector3.zero;
        private bool isMoving;
        private CharacterController _characterController;

        public PlayerKeyboardDriver(PlayerInputControlOptions options) : base(options) { }
        
        public override void OnAwake(Transform transform, Camera camera)
        {
            _characterController = transform.gameObject.GetComponent<CharacterController>();
            
            options.moveAction.action.performed += UpdateMoveInput;
            options.moveAction.action.canceled += CancelMoveInput;
        }

        public override void OnEnable()
        {
            base.OnEnable();
            
            options.moveAction.action.Enable();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            
            options.moveAction.action.Disable();
        }

        public override void OnUpdate(Transform transform)
        {
            Move(transform);
        }

        public override void OnLateUpdate(Transform transform) { }
        public override void OnDestroy()
        {
            base.OnDestroy();
            
            options.moveAction.action.performed -= UpdateMoveInput;
            options.moveAction.action.canceled -= CancelMoveInput;
        }

        /// <summary>
        /// Sprint is read here even though this driver never enables the sprint action, so it stays
        /// zero unless something else enables it.
        /// </summary>
        private void Move(Transform transform)
        {
            var sprintMultiplier = options.sprintAction.action.ReadValue<float>() > 0 ? options.sprintMultiplier : 1.0f;
            var zMove = _moveInput.y * options.movementSpeed * sprintMultiplier;
            var xMove = _moveInput.x * options.movementSpeed * sprintMultiplier;
            var rotation = _moveInput.x * options.lookSensitivity;
            
            Vector3 move = new Vector3(xMove, 0, zMove);
            move = transform.rotation * move;

            // Turns lookSensitivity times 90 degrees per second at full input; at 1.0 a held key
            // turns 90 degrees per second.
            transform.Rotate(0, rotation * 90 * Time.deltaTime, 0);

            _currentMovement.x = move.x;
            _currentMovement.z = move.z;

            // Vertical movement is never changed here, so this driver applies no gravity or
            // jumping.
            _characterController.Move(_currentMovement * Time.deltaTime);
            isMoving = _moveInput.y != 0 || _moveInput.x != 0;
        }
        
        private void UpdateMoveInput(InputAction.CallbackContext context)
        {
            _moveInput = context.ReadValue<Vector2>();
        }
        
        private void CancelMoveInput(InputAction.CallbackContext context)
        {
            _moveInput = Vector2.zero;
        }
    }
}
