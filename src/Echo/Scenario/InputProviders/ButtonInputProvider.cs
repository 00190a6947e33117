using UnityEngine;
using UnityEngine.Events;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Base for buttons that report press, hold and release through events, optionally gated by a
    /// priority group.
    /// </summary>
    public abstract class ButtonInputProvider : OverridableInputProvider<ButtonState>
    {
        [Header("Events")]
        
        [SerializeField]
        private UnityEvent onPressEvent;
        
        [SerializeField]
        private UnityEvent onHoldEvent;
        
        [SerializeField]
        private UnityEvent onReleaseEvent;

        private ButtonInputPriorityGroup _priorityGroup;

        public ButtonState CurrentState { get; private set; }

        #region Public Methods

        public void AddToPriorityGroup(ButtonInputPriorityGroup priorityGroup)
        {
            _priorityGroup = priorityGroup;
        }
        
        public void AddPressListener(UnityAction action)
        {
            onPressEvent.AddListener(action);
        }

        public void AddHoldListener(UnityAction action)
        {
            onHoldEvent.AddListener(action);
        }

        public void AddReleaseListener(UnityAction action)
        {
            onReleaseEvent.AddListener(action);
        }

        public void RemovePressListener(UnityAction action)
        {
            onPressEvent.RemoveListener(action);
        }

        public void RemoveHoldListener(UnityAction action)
        {
            onHoldEvent.RemoveListener(action);
        }

        public void RemoveReleaseListener(UnityAction action)
        {
            onReleaseEvent.RemoveListener(action);
        }

        /// <summary>
        /// Overriding sets the state without invoking any event or consulting the priority group.
        /// </summary>
        public override void OverrideState(ButtonState newValue)
        {
            CurrentState = newValue;
        }

        #endregion
        
        #region Protected Methods

        /// <summary>
        /// Without priority the call is dropped entirely: neither the state nor the event changes.
        /// </summary>
        protected void InvokePressEvent()
        {
            if (_priorityGroup != null && !_priorityGroup.HasPriority(this))
            {
                return;
            }
            
            CurrentState = ButtonState.Pressed;
            onPressEvent.Invoke();
        }

        protected void InvokeHeldEvent()
        {
            if (_priorityGroup != null && !_priorityGroup.HasPriority(this))
            {
                return;
            }
            
            CurrentState = ButtonState.Held;
            onHoldEvent.Invoke();
        }

        protected void InvokeReleaseEvent()
        {
            if (_priorityGroup != null && !_priorityGroup.HasPriority(this))
            {
                return;
            }
            
            // Release also asks for priority, which grants it when nobody holds it, so a lone
            // release can make this provider the holder until the group sees all buttons released.
            CurrentState = ButtonState.Released;
            onReleaseEvent.Invoke();
        }
        
        #endregion
    }
}
