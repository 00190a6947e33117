/*
 * Transform space, local 0 or world 1, labelled for the Inspector.
 */
using UnityEngine;

namespace Echo.Scenario {
    public enum TransformSpace {
        [InspectorName("Local")] LOCAL = 0,
        [InspectorName("World")] WORLD = 1
    }
}
