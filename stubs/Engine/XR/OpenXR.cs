// Stand-in for UnityEngine.XR.OpenXR.Features.Interactions (OpenXR Plugin): controller device types that are never present here.
using UnityEngine.InputSystem;

namespace UnityEngine.XR.OpenXR.Features.Interactions
{
    public class OculusTouchControllerProfile
    {
        public class OculusTouchController : InputDevice
        {
            private OculusTouchController() : base("OculusTouchController")
            {
            }
        }
    }

    public class ValveIndexControllerProfile
    {
        public class ValveIndexController : InputDevice
        {
            private ValveIndexController() : base("ValveIndexController")
            {
            }
        }
    }
}
