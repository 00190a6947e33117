using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Hinge lever whose end stops, taken from the hinge limits, raise min and max events.
    /// </summary>
    public class PhysicsLever : HandleInputProvider
    {
        [SerializeField]
        private Vector3 rotationAxis;

        [SerializeField] 
        private bool useAngleSnapping = true;

        [SerializeField] 
        private float thresholdAngle = 22.5f;
        
        private HingeJoint _hingeJoint;
        private Vector2 _angleLimits;
        private Vector3 _startPosition;

        private bool _isMin;
        private bool _isMax;

        private bool _ignorePositionEvents;

        private string _interactableName;

        private void Start()
        {
            _hingeJoint = GetComponent<HingeJoint>();
            // Limits are cached in Start, so later changes to the hinge limits do not affect the
            // override or clamping.
            _angleLimits = new Vector2(_hingeJoint.limits.min, _hingeJoint.limits.max);
            _startPosition = transform.localPosition;
            
            _interactableName = GetComponentInParent<InteractableComponent>().name;
        }

        public override void OverrideState(HandleState state)
        {
            // Unless the lever already sits at that end, the next end position is attributed to the
            // parameter and raises no event.
            _ignorePositionEvents = !(state == HandleState.AtMin && _isMin) && !(state == HandleState.AtMax && _isMax);

            switch (state)
            {
                case HandleState.AtMin:
                    // Assumes rotationAxis is a unit axis; the limit angle scales it into Euler
                    // angles.
                    _hingeJoint.transform.localEulerAngles = rotationAxis * _angleLimits.x;
                    break;
                
                case HandleState.AtMax:
                    _hingeJoint.transform.localEulerAngles = rotationAxis * _angleLimits.y;
                    break;
            }
        }

        private void FixedUpdate()
        {
            if (useAngleSnapping)
            {
                // Past the threshold either way, the motor drives toward that side, snapping the
                // lever to the nearer end; with 22.5, an angle of 30 drives positive.
                if (_hingeJoint.angle > thresholdAngle)
                {
                    var newMotor = new JointMotor
                    {
                        force = _hingeJoint.motor.force,
                        targetVelocity = Mathf.Abs(_hingeJoint.motor.targetVelocity)
                    };
				
                    _hingeJoint.motor = newMotor;
                }
                else if (_hingeJoint.angle < -thresholdAngle)
                {
                    var newMotor = new JointMotor
                    {
                        force = _hingeJoint.motor.force, 
                        targetVelocity = Mathf.Abs(_hingeJoint.motor.targetVelocity) * -1
                    };
				
                    _hingeJoint.motor = newMotor;
                }
            }
            
            // End events fire once on arrival; reaching the opposite end re-arms the first one.
            if (_hingeJoint.angle >= _hingeJoint.limits.max)
            {
                if (!_isMax)
                {
                    _isMax = true;
                    _isMin = false;

                    if (_ignorePositionEvents)
                    {
                        LogStateChange(HandleState.AtMax, true);
                        _ignorePositionEvents = false;
                    }
                    else
                    {
                        LogStateChange(HandleState.AtMax, false);
                        
                        onMaxEvent?.Invoke();
                    }
                }
            }
            else if (_hingeJoint.angle <= _hingeJoint.limits.min)
            {
                if (!_isMin)
                {
                    _isMax = false;
                    _isMin = true;
                    
                    if (_ignorePositionEvents)
                    {
                        LogStateChange(HandleState.AtMin, true);
                        _ignorePositionEvents = false;
                    }
                    else
                    {
                        LogStateChange(HandleState.AtMin, false);
                        
                        onMinEvent?.Invoke();
                    }
                }
            }
        }

        private void LateUpdate()
        {
            // Locks position so only rotation follows the hinge.
            transform.localPosition = _startPosition;

            var euler = transform.localEulerAngles;
            
            euler = ClampEulerAngles(euler, rotationAxis * _angleLimits.x, rotationAxis * _angleLimits.y);
            
            transform.localEulerAngles = euler;
        }

        public Vector3 ClampEulerAngles(Vector3 eulerAngles, Vector3 minAngles, Vector3 maxAngles)
        {
            // Euler angles come back in 0 to 360; without normalizing, 350 would not clamp as -10.
            eulerAngles = NormalizeEulerAngles(eulerAngles);
        
            eulerAngles.x = Mathf.Clamp(eulerAngles.x, minAngles.x, maxAngles.x);
            eulerAngles.y = Mathf.Clamp(eulerAngles.y, minAngles.y, maxAngles.y);
            eulerAngles.z = Mathf.Clamp(eulerAngles.z, minAngles.z, maxAngles.z);

            return eulerAngles;
        }
        
        private Vector3 NormalizeEulerAngles(Vector3 eulerAngles)
        {
            eulerAngles.x = NormalizeAngle(eulerAngles.x);
            eulerAngles.y = NormalizeAngle(eulerAngles.y);
            eulerAngles.z = NormalizeAngle(eulerAngles.z);

            return eulerAngles;
        }
        
        /// <summary>
        /// Brings an angle into the -180 to 180 range, for example 270 to -90 and -200 to 160.
        /// </summary>
        private float NormalizeAngle(float angle)
        {
            // Normalize within -180 to 180 range
            while (angle < -180f)
                angle += 360f;
            while (angle > 180f)
                angle -= 360f;

            return angle;
        }

        private void LogStateChange(HandleState state, bool isForced)
        {
            Debug.Log($"[{_interactableName}]{(isForced ? " Forced by parameter to " : " Set by user to ")}" + state);
        }
    }
}
