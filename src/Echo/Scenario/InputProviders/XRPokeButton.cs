using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Filtering;
using UnityEngine.XR.Interaction.Toolkit.Utilities.Tweenables.Primitives;
using Unity.Mathematics;
using Unity.XR.CoreUtils.Bindings;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// A button face that follows a poking fingertip along the local poke axis. Press and release
    /// events come from where the tween settles, not straight from the interactor.
    /// </summary>
    public class XRPokeButton : ButtonInputProvider
    {
        [Header("Settings")]
        [SerializeField]
        [Min(0f)]
        [Tooltip("Multiplies transform position interpolation as a factor of Time.deltaTime. If 0, no smoothing will be applied.")]
        private float _smoothingSpeed = 16f;
        [SerializeField]
        [Tooltip("When this component is no longer the target of the poke, the target transform returns to the original position.")]
        private bool _returnToInitialPosition = true;
        [SerializeField]
        [Tooltip("Whether to apply the follow animation if the target of the poke is a child of this transform. This is useful for UI objects that may have child graphics.")]
        private bool _applyIfChildIsTarget = true;

        [Space]
        [SerializeField]
        private bool _useHapticOnPress = true;
        [SerializeField]
        [Min(0f)]
        private float _hapticIntensity = 0.1f;
        [SerializeField]
        [Min(0f)]
        private float _hapticDuration = 0.1f;
        
        [Header("References")]
        [SerializeField]
        [Tooltip("Transform that will move in the poke direction when this or a parent GameObject is poked.\nNote: Should be a direct child GameObject.")]
        private Transform _targetTransform;
        [SerializeField]
        private XRPokeFilter _pokeFilter;
        [SerializeField]
        [Tooltip("Whether to keep the target transform from moving past a maximum distance from the poke target.")]
        private bool _clampToMaxDistance;
        [SerializeField]
        [Tooltip("The maximum distance from this transform that the target transform can move.")]
        private float _maxDistance;

        private XRBaseController _controller;
        private Vector3 _initialPosition;
        /// <summary>
        /// This is never set to true in the code shown, so the first-frame branch in LateUpdate is
        /// not taken.
        /// </summary>
        private bool _isFirstFrame;
        private readonly Vector3TweenableVariable _transformTween = new Vector3TweenableVariable();
        /// <summary>
        /// Used as the full tween step on the first frame and as the press depth when clamping is
        /// off.
        /// </summary>
        private const float UNSET_MAX_DISTANCE = 1f;
        private readonly BindingsGroup _bindingsGroup = new BindingsGroup();

        private void Start()
        {
            // Read in Start, so the rest position is wherever the target sits at startup, before
            // any poke has happened.
            _initialPosition = _targetTransform.localPosition;
            _bindingsGroup.AddBinding(_transformTween.Subscribe(OnTransformTweenUpdate));
            // SubscribeAndUpdate calls the handler once straight away with the current poke state,
            // so the tween target is set before the first LateUpdate.
            _bindingsGroup.AddBinding(_pokeFilter.pokeStateData.SubscribeAndUpdate(OnPokeStateDataUpdate));
        }

        protected void LateUpdate()
        {
            if (_isFirstFrame)
            {
                // A step of 1 jumps straight to the target and skips smoothing.
                _transformTween.HandleTween(UNSET_MAX_DISTANCE);
                _isFirstFrame = false;
                return;
            }

            _transformTween.HandleTween(_smoothingSpeed > 0f ? Time.deltaTime * _smoothingSpeed : 1f);
            HandleHeldEvent();
        }

        private void OnDestroy()
        {
            // The bindings are cleared before the tween is disposed, so the handlers cannot run on
            // a tween that has already been disposed.
            _bindingsGroup.Clear();
            _transformTween?.Dispose();
        }

        public void Select(SelectEnterEventArgs args)
        {
            // Only poke interactors get a controller for haptics; any other interactor leaves the
            // controller as it was.
            if (args.interactorObject is XRPokeInteractor interactor && interactor != null)
            {
                _controller = interactor.GetComponentInParent<XRBaseController>();
            }
        }
        
        public void SelectExit(SelectExitEventArgs args)
        {
            _controller = null;
        }
        
        /// <summary>
        /// Raises the held event only while the button is away from its rest position and the tween
        /// has exactly reached the current fingertip point.
        /// </summary>
        private void HandleHeldEvent()
        {
            PokeStateData data = _pokeFilter.pokeStateData.Value;
            Transform target = data.target;

            if (target == null)
            {
                return;
            }
            
            Vector3 targetPosition = target.InverseTransformPoint(data.axisAlignedPokeInteractionPoint);

            // Float equality is exact on purpose: the tween only meets its target exactly once it
            // has finished converging.
            if (!CompareVector3Float3(_transformTween.target, _initialPosition) 
                && CompareVector3Float3(_transformTween.Value, targetPosition))
            {
                InvokeHeldEvent();
            }
        }
        
        public override void OverrideState(ButtonState state)
        {
            base.OverrideState(state);

            switch (state)
            {
                default:
                    return;
                case ButtonState.Released:
                    _transformTween.target = _initialPosition;
                    break;
                case ButtonState.Pressed:
                case ButtonState.Held:
                    // The press position is offset from the rest position along the negative
                    // forward axis, scaled to the max distance or to 1 when clamping is off, and
                    // given in the parent's local space.
                    var forward = _targetTransform.localRotation * Vector3.back;
                    _transformTween.target = _initialPosition + forward * (_clampToMaxDistance ? _maxDistance : UNSET_MAX_DISTANCE);
                    break;
            }
        }
        
        private void OnTransformTweenUpdate(float3 newLocalPosition)
        {
            _targetTransform.localPosition = newLocalPosition;

            // Reaching the rest position counts as a release and reaching the target counts as a
            // press, and both can fire on every tween update that meets the condition.
            if (CompareVector3Float3(_initialPosition, newLocalPosition))
            {
                InvokeReleaseEvent();
            }
            else if (CompareVector3Float3(_transformTween.target, newLocalPosition))
            {
                InvokePressEvent();

                if (_useHapticOnPress && _controller != null)
                {
                    _controller.SendHapticImpulse(_hapticIntensity, _hapticDuration);
                }
            }
        }

        private void OnPokeStateDataUpdate(PokeStateData data)
        {
            Transform target = data.target;

            // When children count, the target transform itself also passes, because IsChildOf
            // returns true for the same transform.
            if (_applyIfChildIsTarget ? target != null && target.IsChildOf(transform) : target == transform)
            {
                Vector3 targetPosition = target.InverseTransformPoint(data.axisAlignedPokeInteractionPoint);

                // The squared magnitudes are compared so no square root is needed; with a max
                // distance of 0.02 any offset past 0.0004 squared is clamped.
                if (_clampToMaxDistance && targetPosition.sqrMagnitude > _maxDistance * _maxDistance)
                {
                    targetPosition = Vector3.ClampMagnitude(targetPosition, _maxDistance);
                }

                _transformTween.target = targetPosition;
            }
            else if (_returnToInitialPosition)
            {
                _transformTween.target = _initialPosition;
            }
        }

        /// <summary>
        /// Converts to Vector3 so Unity's == is used, which treats vectors as equal when they are
        /// within roughly 1e-5 of each other.
        /// </summary>
        private static bool CompareVector3Float3(float3 float3, Vector3 vector3)
        {
            return new Vector3(float3.x, float3.y, float3.z) == vector3;
        }
    }
}
