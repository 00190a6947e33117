using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    public static class ParameterWildcards
    {
        public const string FLOAT_FALSE_NAME = "false-float";
        public const float FLOAT_FALSE = 0.0f;

        public const string FLOAT_TRUE_NAME = "true-float";
        public const float FLOAT_TRUE = Mathf.Infinity;

        /// <summary>
        /// True only when both the false and true wildcard keys are present; one key alone does not
        /// count.
        /// </summary>
        public static bool UsesBooleanFloat(this JObject wildcards)
        {
            return wildcards.ContainsKey(FLOAT_FALSE_NAME) && wildcards.ContainsKey(FLOAT_TRUE_NAME);
        }

        /// <summary>
        /// Indexes both keys directly, so call this only after UsesBooleanFloat has returned true.
        /// </summary>
        public static bool UsesFloatWildcardValues(this JObject wildcards)
        {
            return wildcards[FLOAT_FALSE_NAME].Type == JTokenType.Float
                   && wildcards[FLOAT_TRUE_NAME].Type == JTokenType.Float;
        }

        /// <summary>
        /// A float acts as a boolean only when it is exactly 0 or positive infinity; any other
        /// value, such as 1, is not boolean.
        /// </summary>
        public static bool IsBooleanFloat(float value)
        {
            return value == FLOAT_FALSE || value == FLOAT_TRUE;
        }

        /// <summary>
        /// Compares against the invariant-culture text of positive infinity, so the string must be
        /// formatted the same way to match.
        /// </summary>
        public static bool IsTrueFloat(string value)
        {
            return value == FLOAT_TRUE.ToString(CultureInfo.InvariantCulture);
        }
    }
}
