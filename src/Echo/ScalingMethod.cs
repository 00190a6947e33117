/*
 * Scaling curves with fixed values: linear 0, logarithmic 1, segmented 2.
 */
using UnityEngine;

namespace Echo {
    public enum ScalingMethod {
        [InspectorName("Linear")] LINEAR = 0,
        [InspectorName("Logarithmic")] LOGARITHMIC = 1,
        [InspectorName("Segmented")] SEGMENTED = 2
    }
}
