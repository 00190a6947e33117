/*
 * Serializable options for showing a float as text: a custom format, decimals, removing the
 * decimal dot, and using the absolute value.
 */
using System;

namespace Echo.Scenario {
    [Serializable]
    public struct FloatTextOptions {
        public bool useCustomStringFormat;
        public string customStringFormat;
        public float decimals;
        public bool removeDecimalDot;
        public bool useAbsoluteValue;
    }
}
