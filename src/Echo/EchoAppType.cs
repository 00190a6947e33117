/*
 * Public application types with fixed values 0 to 3. UNKNOWN is 0, so it is the enum's default
 * value.
 */
using UnityEngine;

namespace Echo {
    //Public App Types
    public enum EchoAppType {
        [InspectorName("Unknown")] UNKNOWN = 0,
        [InspectorName("Guide")] GUIDE = 1,
        [InspectorName("Explore")] EXPLORE = 2,
        [InspectorName("Create")] CREATE = 3
    }
}
