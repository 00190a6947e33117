using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Pair of physical buttons where pressing one sets the toggle on or off; only the button not
    /// yet pressed reacts to physics.
    /// </summary>
    public class PhysicsToggleButtons : ToggleButtonsInputProvider
    {
        [SerializeField]
        private GameObject toggleOnButton;
        
        [SerializeField]
        private GameObject toggleOffButton;

        [SerializeField]
        private Vector3 pressDirection;

        private bool _isToggledOn;
        
        private Vector3 _idlePositionOn;
        
        private Vector3 _idlePositionOff;

        private bool _ignorePositionEvents;

        private string _interactableName;

        private void Start()
        {
            _idlePositionOn = toggleOnButton.transform.localPosition;
            _idlePositionOff = toggleOffButton.transform.localPosition;
            
            // Starts off: the on button is movable, the off button is locked kinematic at its
            // press point.
            toggleOnButton.GetComponent<Rigidbody>().isKinematic = false;
            toggleOffButton.GetComponent<Rigidbody>().isKinematic = true;
            
            // Places the off button pressed at start, matching the off state.
            toggleOffButton.transform.localPosition = pressDirection;

            _interactableName = GetComponentInParent<InteractableComponent>().name;
        }
        
        public override void OverrideState(ToggleState state)
        {
            if ((state == ToggleState.On && _isToggledOn) || (state == ToggleState.Off && !_isToggledOn))
                return;

            _ignorePositionEvents = true;
            
            switch (state)
            {
                case ToggleState.Off:
                    // Moving a button to its press point lets the next physics step detect it and
                    // switch the state.
                    toggleOffButton.transform.localPosition = pressDirection;
                    break;
                
                case ToggleState.On:
                    toggleOnButton.transform.localPosition = pressDirection;
                    break;
            }
        }

        private void FixedUpdate()
        {
            if (!_isToggledOn)
            { //If the toggle button isn't toggled on, and is not in the idle position
                if (toggleOnButton.transform.localPosition != _idlePositionOn)
                {
                    var _distanceFromIdle = Vector3.Distance(toggleOnButton.transform.localPosition, _idlePositionOn);
                    var _fullDistance = Vector3.Distance(pressDirection, _idlePositionOn);
                    
                    if (_distanceFromIdle >= _fullDistance)
                    {
                        _isToggledOn = true;
                        
                        // Make sure it can't go further than the press direction.
                        toggleOnButton.transform.localPosition = pressDirection;
                        toggleOnButton.GetComponent<Rigidbody>().isKinematic = true;
                        
                        // Puts the off button at 90% of the press point, for example 0.5 becomes
                        // 0.45, just short of the threshold so it does not flip back immediately.
                        toggleOffButton.transform.localPosition = pressDirection - (pressDirection * 0.1f);
                        toggleOffButton.GetComponent<Rigidbody>().isKinematic = false;

                        // Invoke desired event.
                        if (_ignorePositionEvents)
                        {
                            LogStateChange(ToggleState.On, true);
                            _ignorePositionEvents = false;
                            // A forced on returns early, so the off check waits until the next
                            // step.
                            return;
                        }
                        else
                        {
                            LogStateChange(ToggleState.On, false);
                            onOnEvent?.Invoke();
                        }
                    }
                }
            }
            
            // Also runs right after an unforced switch to on, which is safe only while the off
            // button sits short of its threshold.
            if (_isToggledOn && toggleOffButton.transform.localPosition != _idlePositionOff)
            {
                var _distanceFromIdle = Vector3.Distance(toggleOffButton.transform.localPosition, _idlePositionOff);
                var _fullDistance = Vector3.Distance(pressDirection, _idlePositionOff);
                       
                if (_distanceFromIdle >= _fullDistance)
                {
                    _isToggledOn = false;

                    toggleOnButton.GetComponent<Rigidbody>().isKinematic = false;
                    toggleOnButton.transform.localPosition = pressDirection - (pressDirection * 0.1f);
                    
                    toggleOffButton.GetComponent<Rigidbody>().isKinematic = true;
                    toggleOffButton.transform.localPosition = pressDirection;
                            
                    // Invoke desired event.
                    if (_ignorePositionEvents)
                    {
                        LogStateChange(ToggleState.Off, true);
                        _ignorePositionEvents = false;
                    }
                    else
                    {
                        LogStateChange(ToggleState.Off, false);
                        onOffEvent?.Invoke();
                    }
                }
            }
        }

        private void LateUpdate()
        {
            // Each button is kept between the press point and its own rest position, per axis.
            toggleOnButton.transform.localPosition = Clamp(toggleOnButton.transform.localPosition, pressDirection, _idlePositionOn);
            toggleOffButton.transform.localPosition = Clamp(toggleOffButton.transform.localPosition, pressDirection, _idlePositionOff);
        }

        public Vector3 Clamp(Vector3 value, Vector3 Min, Vector3 Max)
        {
            value.x = Mathf.Clamp(value.x, Min.x, Max.x);
            value.y = Mathf.Clamp(value.y, Min.y, Max.y);
            value.z = Mathf.Clamp(value.z, Min.z, Max.z);
            return value;
        }

        private void LogStateChange(ToggleState state, bool isForced)
        {
            Debug.Log($"[{_interactableName}]{(isForced ? " Forced by parameter to " : " Set by user to ")}" + state);
        }
    }
}
