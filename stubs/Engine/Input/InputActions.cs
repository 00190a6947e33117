// Stand-in for the Input System's actions (com.unity.inputsystem): actions that a test or the start performs and cancels.
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public sealed class InputAction
    {
        [SerializeField] private string m_Name = "";
        private object _value;
        private bool _inProgress;
        private int _performedFrame = -1;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name => m_Name;
        public bool enabled { get; private set; }
        public bool triggered => enabled && _performedFrame == Time.frameCount;

        public void Enable() => enabled = true;

        /// <summary>An action in progress is canceled first, as Unity does.</summary>
        public void Disable()
        {
            if (enabled)
            {
                CancelNow();
                enabled = false;
            }
        }

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value);

        /// <summary>Stand-in only: at the start of the next frame (Unity's input update) the enabled action takes the value
        /// (null: 1f, a press), raises started if it was not in progress, then performed; triggered holds for that frame.</summary>
        public void Perform(object value = null) => Engine.Post(() => PerformNow(value ?? 1f));

        /// <summary>Stand-in only: at the start of the next frame an action in progress goes back to its default and raises canceled.</summary>
        public void Cancel() => Engine.Post(CancelNow);

        private void PerformNow(object value)
        {
            if (!enabled)
            {
                return;
            }

            _value = value;
            if (!_inProgress)
            {
                _inProgress = true;
                started?.Invoke(new CallbackContext(this, value));
            }

            _performedFrame = Time.frameCount;
            performed?.Invoke(new CallbackContext(this, value));
        }

        private void CancelNow()
        {
            if (!enabled || !_inProgress)
            {
                return;
            }

            _inProgress = false;
            _value = null;
            canceled?.Invoke(new CallbackContext(this, null));
        }

        internal static TValue Convert<TValue>(object value) where TValue : struct
        {
            switch (value)
            {
                case null:
                    return default;
                case TValue typed:
                    return typed;
                case IConvertible _ when typeof(TValue).IsPrimitive:
                    return (TValue)System.Convert.ChangeType(value, typeof(TValue));
                default:
                    throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from an action with a value of type '{value.GetType().Name}'");
            }
        }

        public struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(InputAction action, object value)
            {
                this.action = action;
                _value = value;
            }

            public InputAction action { get; }

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value);
        }
    }

    public class InputActionAsset : ScriptableObject
    {
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputAction m_Action;

        public InputAction action => m_Action;
    }

    [Serializable]
    public struct InputActionProperty
    {
        [SerializeField] private bool m_UseReference;
        [SerializeField] private InputAction m_Action;
        [SerializeField] private InputActionReference m_Reference;

        /// <summary>Without a reference, the embedded action, which Unity's serializer always creates.</summary>
        public InputAction action
        {
            get
            {
                if (m_UseReference)
                {
                    return m_Reference != null ? m_Reference.action : null;
                }

                return m_Action ??= new InputAction();
            }
        }
    }
}
