using System;
using Newtonsoft.Json.Linq;
using Echo.Shared.Player;
using static Echo.Shared.TaggedGameObjects;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Boolean setting that shows the equipment and makes it follow one tracked part of the
    /// controlling player while true, and hides it and restores its starting pose while false.
    /// </summary>
    public class ParameterEquipment : ParameterComponent<BooleanInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private Transform _equipmentTransform;
        [SerializeField] private AttachmentTarget _target;
        
        private IPlayerController _playerController;
        private Transform _targetTransform;
        private TransformState _initialState;

        private void Awake()
        {
            if (_equipmentTransform == null)
                _equipmentTransform = transform;

            // Captures the local pose before anything is attached so that detaching can return the
            // equipment to it.
            _initialState = new TransformState(_equipmentTransform);
        }

        /// <summary>
        /// Runs in LateUpdate so the copy happens after the target has moved this frame; world
        /// scale is not copied, only the target's local scale.
        /// </summary>
        private void LateUpdate()
        {
            if (!Instance.currentValue)
                return;

            if (_targetTransform == null)
                return;

            _equipmentTransform.position = _targetTransform.position;
            _equipmentTransform.rotation = _targetTransform.rotation;
            _equipmentTransform.localScale = _targetTransform.localScale;
        }
        
        #region Instance Methods
        public override void OnChangeStateRequest()
        {
            // Nothing changes, not even visibility, until a matching player controller is found.
            if (!InitializePlayerController())
                return;

            if (Instance.currentValue)
                AttachToPlayer();
            else
                DetachFromPlayer();
            
            _equipmentTransform.gameObject.SetActive(Instance.currentValue);
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            foreach (string enumValue in ParameterEnumValues.DEFAULT_BOOLEAN_VALUES)
                AddEnumValueToJson(json, enumValue);
        }
        #endregion

        private void AttachToPlayer()
        {
            switch (_target)
            {
                case AttachmentTarget.HEAD:
                    _targetTransform = _playerController.Proxy.Head;
                    break;
                
                case AttachmentTarget.LEFT_HAND:
                    _targetTransform = _playerController.Proxy.LeftHand;
                    break;
                
                case AttachmentTarget.RIGHT_HAND:
                    _targetTransform = _playerController.Proxy.RightHand;
                    break;
                
                case AttachmentTarget.BODY:
                    _targetTransform = _playerController.Proxy.Body;
                    break;
                
                default:
                    // Every attachment target must be handled here, otherwise attaching throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void DetachFromPlayer()
        {
            _initialState.ApplyTo(_equipmentTransform);
            
            _targetTransform = null;
        }

        /// <summary>
        /// Looks up the player whose proxy actor number matches the controlling actor and caches
        /// it, so a later change of controller is not picked up.
        /// </summary>
        private bool InitializePlayerController()
        {
            if (_playerController != null)
                return true;
            
            _playerController = Player.GetComponent<IPlayerController>(controller =>
            {
                return controller.Proxy.ControllerActorNumber == Instance.ControllerActorNumber;
            });

            if (_playerController == null)
                Debug.LogWarning($"Could not find player controller on {Instance.Controller}.");

            return _playerController != null;
        }

        private enum AttachmentTarget
        {
            [InspectorName("Head")]
            HEAD,
            
            [InspectorName("Left Hand")]
            LEFT_HAND,
            
            [InspectorName("Right Hand")]
            RIGHT_HAND,
            
            [InspectorName("Body")]
            BODY
        }

        private readonly struct TransformState
        {
            private readonly Vector3 _localPosition;
            private readonly Vector3 _localEulerAngles;
            private readonly Vector3 _localScale;

            public TransformState(Transform transform)
            {
                _localPosition = transform.localPosition;
                _localEulerAngles = transform.localEulerAngles;
                _localScale = transform.localScale;
            }
            
            public void ApplyTo(Transform transform)
            {
                transform.localPosition = _localPosition;
                transform.localEulerAngles = _localEulerAngles;
                transform.localScale = _localScale;
            }
        }
    }
}
