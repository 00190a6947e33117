/*
 * Parameter data types with fixed values 0 to 3; INT is labelled Integer in the Inspector.
 */
using UnityEngine;
using System;

namespace Echo {
    public enum ParameterDataType {
        [InspectorName("Float")] FLOAT = 0,
        [InspectorName("Integer")] INT = 1,
        [InspectorName("Boolean")] BOOLEAN = 2,
        [InspectorName("String")] STRING = 3
    }
}
