/*
 * Scenario play mode with fixed values: group is 0 and individual is 1.
 */
using UnityEngine;

namespace Echo.Scenario {
    public enum ScenarioPlayMode {

        [InspectorName("Group")] GROUP = 0,
        [InspectorName("Individual")] INDIVIDUAL = 1
    }
}
