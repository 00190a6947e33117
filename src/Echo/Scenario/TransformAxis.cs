/*
 * Axis choice with fixed values: x is 0, y is 1, z is 2.
 */
using UnityEngine;

namespace Echo.Scenario {
    public enum TransformAxis {
        [InspectorName("x")] X = 0,
        [InspectorName("y")] Y = 1,
        [InspectorName("z")] Z = 2
    }
}
