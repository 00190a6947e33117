using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Serializable settings shared by every desktop input driver.
    /// </summary>
    [Serializable]
    public class PlayerInputControlOptions
    {
        [Header("Input Actions")]
        public InputActionProperty moveAction;
        public InputActionProperty lookAction;
        public InputActionProperty jumpAction;
        public InputActionProperty sprintAction;
        public InputActionProperty menuAction;
        
        [Header("Movement")]
        public float movementSpeed = 1.5f;
        public float sprintMultiplier = 2.0f;
        public float jumpPower = 5.0f;
        /// <summary>
        /// Subtracted as a positive acceleration while airborne, so it must stay positive.
        /// </summary>
        public float gravity = 9.81f;
        
        [Header("Look Settings")]
        public float lookSensitivity = 1.0f;
        /// <summary>
        /// Vertical camera pitch is clamped to plus or minus this many degrees.
        /// </summary>
        public float lookVerticalLimit = 60f;
    }
    
    /// <summary>
    /// Plain class driven by a MonoBehaviour through these hooks; OnAwake must run before OnEnable
    /// and OnUpdate.
    /// </summary>
    public abstract class PlayerInputDriver
    {
        protected readonly PlayerInputControlOptions options;
        
        protected PlayerInputDriver(PlayerInputControlOptions options)
        {
            this.options = options;
        }
        
        public abstract void OnAwake(Transform transform, Camera camera);
        public virtual void OnEnable() { }
        public virtual void OnDisable() { }
        public abstract void OnUpdate(Transform transform);
        public abstract void OnLateUpdate(Transform transform);
        public virtual void OnDestroy() { }
        
        /// <summary>
        /// An unknown value returns null, and callers dereference the driver without checking.
        /// </summary>
        public static PlayerInputDriver Create(DesktopPlayerControls controls, PlayerInputControlOptions options)
        {
            return controls switch
            {
                DesktopPlayerControls.KEYBOARD => new PlayerKeyboardDriver(options),
                DesktopPlayerControls.KEYBOARD_AND_MOUSE => new PlayerKeyboardAndMouseDriver(options),
                DesktopPlayerControls.NONE => new NoPlayerInputDriver(options),
                _ => null
            };
        }

        /// <summary>
        /// Unknown values report true so the fallback in the desktop controller never loops on
        /// them.
        /// </summary>
        public static bool HasRequiredDevices(DesktopPlayerControls controls)
        {
            return controls switch
            {
                DesktopPlayerControls.KEYBOARD => Keyboard.current is not null,
                DesktopPlayerControls.KEYBOARD_AND_MOUSE => Keyboard.current is not null && Mouse.current is not null,
                DesktopPlayerControls.NONE => true,
                _ => true
            };
        }
    }
}
