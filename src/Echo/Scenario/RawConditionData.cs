/*
 * Serializable raw condition: a parameter and its data type, a ComparisonOperator, and the value
 * to compare against, kept as a string.
 */
using System;

using UnityEngine;

namespace Echo.Scenario {
    [Serializable]
    public struct RawConditionData {
        public const string INSPECTOR_NAME = "Condition";
        
        public ParameterInfo parameter;

        public ParameterDataType dataType;
        public ComparisonOperator comparison;
        public string value;
    }
}
