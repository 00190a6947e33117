/*
 * Serializable raw action: a target parameter and its data type, a duration and a speed, and the
 * new value kept as a string.
 */
using System;

namespace Echo.Scenario {

    [Serializable]
    public struct RawActionData {
        public const string INSPECTOR_NAME = "Action";

        public ParameterInfo parameter;

        public ParameterDataType dataType;
        public float duration;
        public float speed;
        public string newValue;
    }
}
