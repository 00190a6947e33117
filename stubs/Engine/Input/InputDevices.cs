// Stand-in for the Input System's devices and controls (com.unity.inputsystem): a keyboard and a mouse are present, no other device.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        private static readonly List<InputDevice> _devices = new List<InputDevice>();

        static InputSystem()
        {
            Engine.Resetting += AddPresentDevices;
            AddPresentDevices();
        }

        public static IReadOnlyList<InputDevice> devices => _devices;

        internal static T Current<T>() where T : InputDevice => _devices.OfType<T>().LastOrDefault();

        private static void AddPresentDevices()
        {
            _devices.Clear();
            _devices.Add(new Keyboard());
            _devices.Add(new Mouse());
        }
    }

    public abstract class InputControl
    {
        protected InputControl(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public virtual float magnitude => 0f;
    }

    public class InputDevice : InputControl
    {
        private readonly List<InputControl> _controls = new List<InputControl>();

        protected InputDevice(string name) : base(name)
        {
        }

        public IReadOnlyList<InputControl> allControls => _controls;

        protected T AddControl<T>(T control) where T : InputControl
        {
            _controls.Add(control);
            return control;
        }
    }

    public class Keyboard : InputDevice
    {
        private readonly List<KeyControl> _keys = new List<KeyControl>();

        /// <summary>
        /// Only these four keys exist here. The Input System's Keyboard has a control for every
        /// key.
        /// </summary>
        public Keyboard() : base("Keyboard")
        {
            enterKey = AddKey("enter");
            numpadEnterKey = AddKey("numpadEnter");
            shiftKey = AddKey("shift");
            tabKey = AddKey("tab");
        }

        public static Keyboard current => InputSystem.Current<Keyboard>();

        public IReadOnlyList<KeyControl> allKeys => _keys;
        public KeyControl enterKey { get; }
        public KeyControl numpadEnterKey { get; }
        public KeyControl shiftKey { get; }
        public KeyControl tabKey { get; }

        private KeyControl AddKey(string keyName)
        {
            var key = AddControl(new KeyControl(keyName));
            _keys.Add(key);
            return key;
        }
    }

    public class Mouse : InputDevice
    {
        /// <summary>
        /// Only the three buttons exist here. The Input System's Mouse also has position, delta and
        /// scroll controls.
        /// </summary>
        public Mouse() : base("Mouse")
        {
            leftButton = AddControl(new ButtonControl("leftButton"));
            middleButton = AddControl(new ButtonControl("middleButton"));
            rightButton = AddControl(new ButtonControl("rightButton"));
        }

        public static Mouse current => InputSystem.Current<Mouse>();

        public ButtonControl leftButton { get; }
        public ButtonControl middleButton { get; }
        public ButtonControl rightButton { get; }
    }

    public class Joystick : InputDevice
    {
        protected Joystick() : base("Joystick")
        {
        }

        public static Joystick current => InputSystem.Current<Joystick>();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private int _pressFrame = -1;
        private int _releaseFrame = -1;

        public ButtonControl(string name) : base(name)
        {
        }

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => _pressFrame == Time.frameCount;
        public override float magnitude => isPressed ? 1f : 0f;

        /// <summary>Stand-in only: the button goes down at the start of the next frame (Unity's input update).</summary>
        public void Press() => Engine.Post(() => SetPressed(true));

        /// <summary>Stand-in only: the button goes up at the start of the next frame.</summary>
        public void Release() => Engine.Post(() => SetPressed(false));

        private void SetPressed(bool pressed)
        {
            if (isPressed != pressed)
            {
                isPressed = pressed;
                if (pressed)
                {
                    _pressFrame = Time.frameCount;
                }
                else
                {
                    _releaseFrame = Time.frameCount;
                }
            }
        }
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(string name) : base(name)
        {
        }
    }
}
