using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// A knob that moves one fixed step for each roll of the controller that goes past the
    /// tolerance, whatever the size of the roll, and gives optional haptic and sound feedback.
    /// </summary>
    public class XRRotaryKnob : RotaryKnobInputProvider
    {
        [Header("Settings")]
        [SerializeField] private int _snapRotationAmount = 25;

        [Space]
        [SerializeField]
        private bool _clampAngle = true;
        [SerializeField]
        private float _minAngle = -90f;
        [SerializeField]
        private float _maxAngle = 90f;

        [Space]
        [SerializeField]
        private bool _useHapticOnRotate = true;
        [Min(0f)]
        [SerializeField]
        private float _hapticIntensity = 0.1f;
        [Min(0f)]
        [SerializeField]
        private float _hapticDuration = 0.1f;

        [Space]
        [SerializeField]
        private bool _playSoundOnRotate = true;

        [Header("References")]
        [SerializeField]
        private Transform _targetTransform;
        [SerializeField]
        private float _angleTolerance;
        [SerializeField]
        private AudioSource _audioSource;
        [SerializeField]
        private AudioClip _audioClip;

        private XRBaseController _controller;
        private Transform _interactorTransform;
        private float _lastInteractorRotation;
        private bool _requiresLastInteractorRotation = true;
        private float _newTargetRotation;
        private bool _requiresRotation;

        private void Update()
        {
            if (!_requiresRotation)
            {
                return;
            }

            UpdateRotationBasedOnAngleDifference();
        }

        public void Select(SelectEnterEventArgs args)
        {
            // Only controller-based interactors give a controller; without one the roll is read
            // from the interactor itself and no haptics are sent.
            if (args.interactorObject is XRBaseControllerInteractor interactor && interactor != null)
            {
                _controller = interactor.xrController;
            }

            _interactorTransform = args.interactorObject.transform;

            _requiresRotation = true;
            // Starting from the knob's current z angle keeps the snap steps lined up with where
            // the knob already sits.
            _newTargetRotation = _targetTransform.localEulerAngles.z;
            if (_clampAngle && _newTargetRotation > _maxAngle)
            {
                _newTargetRotation -= 360f;
            }
            _lastInteractorRotation = 0f;
        }

        public void SelectExit(SelectExitEventArgs args)
        {
            _controller = null;
            _requiresRotation = false;
            // The next Update after a new select only records the baseline roll, so the hand's
            // starting orientation does not cause a step.
            _requiresLastInteractorRotation = true;
        }

        /// <summary>
        /// Example: a range from -90 to 90 with a step of 25 gives 7 values, -90, -65 and so on up
        /// to 60; the 90 end is left out because the division truncates.
        /// </summary>
        public override float[] GetAngleSnapValues()
        {
            var minAngle = _clampAngle ? _minAngle : 0f;
            // With clamping off, 0 to 360 in steps of 25 gives 15 values, and 360 itself is not
            // included.
            var steps = (int)(((_clampAngle ? _maxAngle : 360f) - minAngle) / _snapRotationAmount) + 1; 
            float[] angles = new float[steps];
            float angle = minAngle;

            for (int i = 0; i < steps; i++)
            {
                angles[i] = angle;
                angle += _snapRotationAmount;
            }
            
            return angles;
        }

        public override void OverrideState(float newValue)
        {
            SetRotation(newValue, false);
        }

        private float GetInteractorRotation()
        {
            return _controller != null ? _controller.transform.eulerAngles.z : _interactorTransform.eulerAngles.z;
        }

        private void UpdateRotationBasedOnAngleDifference()
        {
            var newInteractorRotation = GetInteractorRotation();

            if (_requiresLastInteractorRotation)
            {
                _requiresLastInteractorRotation = false;
                _lastInteractorRotation = newInteractorRotation;
                return;
            }
            
            // Euler angles lie between 0 and 360, so a small real turn across 0 shows up as a
            // difference close to 360.
            var angleDifference = Mathf.Abs(_lastInteractorRotation - newInteractorRotation);

            if (angleDifference <= _angleTolerance)
            {
                return;
            }

            // Treats a jump over 270 degrees as a wrap across 0; example: going from 355 to 2
            // gives 360-353, which is 7, so it goes on as a step only if that passes the tolerance.
            if (angleDifference > 270f &&
                CalculateCorrectedAngleDifference(newInteractorRotation, _lastInteractorRotation) < _angleTolerance)
            {
                return;
            }

            RotateTargetBasedOnInteractorRotation(newInteractorRotation);

            // The baseline moves only after a step, so slow turns below the tolerance build up
            // until together they pass it.
            _lastInteractorRotation = newInteractorRotation;
        }

        private void RotateTargetBasedOnInteractorRotation(float newInteractorRotationn)
        {
            // A falling z roll counts as clockwise and adds a positive step; the shortest signed
            // difference keeps the direction right across the wrap.
            var rotateClockwise = Mathf.DeltaAngle(_lastInteractorRotation, newInteractorRotationn) < 0f;
            RotateTarget(rotateClockwise ? RotationDirection.Clockwise : RotationDirection.CounterClockwise);
        }
        
        private void RotateTarget(RotationDirection direction)
        {
            var directionValue = (int)direction;
            _newTargetRotation += _snapRotationAmount * directionValue;

            if (_clampAngle)
            {
                // Once clamped at a limit, further turns in that direction leave the target
                // unchanged, and the equality check below then gives no feedback.
                _newTargetRotation = Mathf.Clamp(_newTargetRotation, _minAngle, _maxAngle);
            }

            // localEulerAngles gives back 0 to 360, while the target can be negative, so
            // RotationEquals also checks the versions offset by 360.
            if (RotationEquals(_targetTransform.localEulerAngles.z, _newTargetRotation))
            {
                return;
            }

            if (_useHapticOnRotate && _controller != null)
            {
                _controller.SendHapticImpulse(_hapticIntensity, _hapticDuration);
            }

            if (_playSoundOnRotate)
            {
                _audioSource.PlayOneShot(_audioClip);
            }

            SetRotation(_newTargetRotation, true);
        }

        /// <summary>
        /// OverrideState sets the rotation without raising onUpdate, so outside changes do not echo
        /// back to listeners.
        /// </summary>
        private void SetRotation(float newAngle, bool invokeUpdateEvent)
        {
            var euler = _targetTransform.localEulerAngles;
            euler.z = newAngle;
            _targetTransform.localEulerAngles = euler;

            if (invokeUpdateEvent)
            {
                onUpdate.Invoke(newAngle);
            }
        }
        
        private static float CalculateCorrectedAngleDifference(float currentAngle, float initialAngle)
        {
            return 360f - Mathf.Abs(currentAngle - initialAngle);
        }
        
        private static bool RotationEquals(float lhs, float rhs)
        {
            if (System.Math.Abs(lhs - rhs) < 0.1f)
            {
                return true;
            }

            if (System.Math.Abs(360f + lhs - rhs) < 0.1f)
            {
                return true;
            }

            if (Mathf.Abs(360f + rhs - lhs) < 0.1f)
            {
                return true;
            }
            
            return false;
        }

        private enum RotationDirection
        {
            Clockwise = 1,
            CounterClockwise = -1,
        }
    }
}
