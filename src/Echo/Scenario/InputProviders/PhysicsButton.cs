using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Button that is pushed physically along its local axis; reaching the press position counts as
    /// pressed, anything short of it as released.
    /// </summary>
    public class PhysicsButton : ButtonInputProvider
    {
        [Header("Settings")]
        
        [SerializeField]
        private Vector3 pressDirection;
        
        //Audio used to indicate ClickOn and ClickOff
        [SerializeField]
        private AudioSource buttonClickSource;
        
        [SerializeField]
        private AudioClip buttonClickPressed;
        
        [SerializeField]
        private AudioClip buttonClickReleased;
        
        private bool _isReleased;
        private bool _isPressed;
        
        private Vector3 _idlePosition;

        private bool _ignorePositionEvents;

        private string _interactableName;

        private void Start()
        {
            // The starting local position is the released rest point used for all distance checks.
            _idlePosition = transform.localPosition;
            _interactableName = GetComponentInParent<InteractableComponent>().name;
        }

        public override void OverrideState(ButtonState state)
        {
            base.OverrideState(state);

            // Unless the button already rests released, the next position change comes from the
            // parameter, so it is logged as forced and raises no event.
            _ignorePositionEvents = !(state == ButtonState.Released && _isReleased);
            
            switch (state)
            {
                case ButtonState.Released:
                    transform.localPosition = _idlePosition;
                    break;
                
                case ButtonState.Pressed:
                    // The press position is set directly as a local position, so pressDirection is
                    // treated as a point, not an offset.
                    transform.localPosition = pressDirection;
                    break;
                
                case ButtonState.Held:
                    transform.localPosition = pressDirection;
                    break;
            }
        }

        private void FixedUpdate()
        {
            // Only positions off the rest point are evaluated; the rest point itself just triggers
            // the release sound.
            if (transform.localPosition != _idlePosition)
            {
                var distanceFromIdle = Vector3.Distance(transform.localPosition, _idlePosition);
                var fullDistance = Vector3.Distance(pressDirection, _idlePosition);
                
                // Pressed when the button is at least as far from rest as the press point; the
                // full distance is from rest to the press point.
                if (distanceFromIdle >= fullDistance)
                {
                    // Make sure it can't go further than the press direction.
                    transform.localPosition = pressDirection;
                    
                    _isReleased = false;
                    // Re-arms the release sound for the next return to rest.
                    hasClickedReleased = false;
                    
                    // Invoke desired event.
                    if (!_isPressed)
                    {
                        _isPressed = true;
                        
                        if (_ignorePositionEvents)
                        {
                            LogStateChange(ButtonState.Pressed, true);
                            _ignorePositionEvents = false;
                            // A forced press returns before the held branch, so no hold follows in
                            // the same step.
                            return;
                        }
                        else
                        {
                            LogStateChange(ButtonState.Pressed, false);
                            InvokePressEvent();

                            if (buttonClickSource && buttonClickPressed)
                            {
                                buttonClickSource.clip = buttonClickPressed;
                                buttonClickSource.Play();
                            }
                        }
                    }

                    // Runs every physics step while fully pressed, so the hold event repeats each
                    // step.
                    if (_isPressed)
                    {
                        if (_ignorePositionEvents)
                        {
                            LogStateChange(ButtonState.Held, true);
                            _ignorePositionEvents = false;
                        }
                        else
                        {
                            LogStateChange(ButtonState.Held, false);
                            InvokeHeldEvent();
                        }
                    }
                }
                else
                {
                    // Any position short of the press point is released, so dropping back a little
                    // ends the press.
                    _isPressed = false;
                        
                    // Release is reported once per press, not every step.
                    if (!_isReleased)
                    {
                        _isReleased = true;
                            
                        if (_ignorePositionEvents)
                        {
                            LogStateChange(ButtonState.Released, true);
                            _ignorePositionEvents = false;
                        }
                        else
                        {
                            LogStateChange(ButtonState.Released, false);
                            InvokeReleaseEvent();
                        }
                    }
                }
            }
            else
            { //This is here to allow the release sound to play when the state is 'released'
              //While NOT adding extra checks to the buttons and levers that could cause
              //problems with flows.
                if (!hasClickedReleased)
                {
                    if (buttonClickSource && buttonClickReleased)
                    {
                        buttonClickSource.clip = buttonClickReleased;
                        buttonClickSource.Play();
                    }
                    hasClickedReleased = true;
                }
            }
        }

        /// <summary>
        /// Starts true so no release sound plays at startup.
        /// </summary>
        private bool hasClickedReleased = true;

        private void OnCollisionEnter(Collision other)
        {
            Debug.Log("Button " + this.name + " is colliding with " + other.gameObject.name);
        }

        private void LateUpdate()
        {
            // Each axis is kept between the pressDirection point and rest; each minimum must not
            // exceed its maximum or Mathf.Clamp gives inverted results.
            transform.localPosition = Clamp(transform.localPosition, pressDirection, _idlePosition);
        }

        public Vector3 Clamp(Vector3 value, Vector3 Min, Vector3 Max)
        {
            value.x = Mathf.Clamp(value.x, Min.x, Max.x);
            value.y = Mathf.Clamp(value.y, Min.y, Max.y);
            value.z = Mathf.Clamp(value.z, Min.z, Max.z);
            return value;
        }

        private void LogStateChange(ButtonState state, bool isForced)
        {
            Debug.Log($"[{_interactableName}]{(isForced ? " Forced by parameter to " : " Set by user to ")}" + state);
        }
    }
}
