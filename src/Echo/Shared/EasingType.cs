/*
 * Easing choices for EasingFunctions.GetFunction with fixed values 0 to 3; NONE is 0 and the
 * default.
 */
using UnityEngine;

namespace Echo.Shared {
    public enum EasingType {
        [InspectorName("None")] NONE = 0,
        [InspectorName("Ease Out Sine")] EASE_OUT_SINE = 1,
        [InspectorName("Ease In Sine")] EASE_IN_SINE = 2,
        [InspectorName("Ease In Out Sine")] EASE_IN_OUT_SINE = 3,
    }
}
