/*
 * Serializable integer range for a parameter wildcard, given by a start value and an end value.
 */
using System;

namespace Echo {

    [Serializable]
    public struct ParameterWildcardConfiguration {
        public int startValue;
        public int endValue;
    }
}
