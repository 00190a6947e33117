/*
 * Comparison operators with fixed values 0 to 5 and lower-case Inspector labels.
 * IScenarioDataProvider.CompareToScenarioValue takes one to test a parameter against a JValue.
 */
using UnityEngine;

namespace Echo.Scenario {
    public enum ComparisonOperator {
        [InspectorName("equals")] EQUALS = 0,
        [InspectorName("not equals")] NOT_EQUALS = 1,
        [InspectorName("greater than")] GREATER_THAN = 2,
        [InspectorName("less than")] LESS_THAN = 3,
        [InspectorName("greater than or equal to")] GREATER_THAN_OR_EQUAL_TO = 4,
        [InspectorName("less than or equal to")] LESS_THAN_OR_EQUAL_TO = 5
    }
}
