using System;
using System.Globalization;
using Echo.Scenario;
using Newtonsoft.Json.Linq;

namespace Echo.Shared
{
    /// <summary>
    /// Reads, compares, copies and parses the JValues that parameter values travel in.
    /// </summary>
    public static class JValueUtility
    {
        /// <summary>
        /// False for a missing or null token and for a value that does not convert to T.
        /// </summary>
        public static bool TryGetValue<T>(JToken token, out T value)
        {
            value = default;

            if (IsEmpty(token))
            {
                return false;
            }

            try
            {
                value = token.Value<T>();
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// Numbers and booleans compare as numbers (booleans as 0 and 1, floats with the parameter
        /// tolerance); anything else compares as invariant text. Missing values only equal each other.
        /// </summary>
        public static bool CompareValues(JValue lhs, JValue rhs, ComparisonOperator comparisonOperator)
        {
            if (IsEmpty(lhs) || IsEmpty(rhs))
            {
                bool bothEmpty = IsEmpty(lhs) && IsEmpty(rhs);
                return comparisonOperator switch
                {
                    ComparisonOperator.EQUALS => bothEmpty,
                    ComparisonOperator.NOT_EQUALS => !bothEmpty,
                    _ => false
                };
            }

            if (TryGetNumber(lhs, out float lhsNumber) && TryGetNumber(rhs, out float rhsNumber))
            {
                return lhsNumber.CompareFloatValues(rhsNumber, comparisonOperator);
            }

            int order = string.CompareOrdinal(ToText(lhs), ToText(rhs));
            return comparisonOperator switch
            {
                ComparisonOperator.EQUALS => order == 0,
                ComparisonOperator.NOT_EQUALS => order != 0,
                ComparisonOperator.GREATER_THAN => order > 0,
                ComparisonOperator.LESS_THAN => order < 0,
                ComparisonOperator.GREATER_THAN_OR_EQUAL_TO => order >= 0,
                ComparisonOperator.LESS_THAN_OR_EQUAL_TO => order <= 0,
                _ => throw new ArgumentOutOfRangeException(nameof(comparisonOperator), comparisonOperator, null)
            };
        }

        /// <summary>
        /// As the three-value form on the current value, but an EQUALS also holds when a number
        /// passed the target since the last evaluation: an interpolating value that steps over 5
        /// between two frames still meets "equals 5" once.
        /// </summary>
        public static bool CompareValues(JValue lastEvaluatedValue, JValue currentValue, JValue targetValue, ComparisonOperator comparisonOperator)
        {
            if (CompareValues(currentValue, targetValue, comparisonOperator))
            {
                return true;
            }

            if (comparisonOperator != ComparisonOperator.EQUALS || IsEmpty(lastEvaluatedValue) || IsEmpty(currentValue) || IsEmpty(targetValue))
            {
                return false;
            }

            if (!TryGetNumber(lastEvaluatedValue, out float last) || !TryGetNumber(currentValue, out float current) || !TryGetNumber(targetValue, out float target))
            {
                return false;
            }

            // The last value itself was already evaluated, so only the way from it to the current value counts.
            return last < current ? last < target && target <= current : current <= target && target < last;
        }

        /// <summary>
        /// Keeps only the raw value: a null target gets a new JValue, an existing one takes the value.
        /// </summary>
        public static void SetValue(ref JValue target, object value)
        {
            object rawValue = value is JValue jValue ? jValue.Value : value;

            if (target == null)
            {
                target = new JValue(rawValue);
                return;
            }

            target.Value = rawValue;
        }

        /// <summary>
        /// Without a data type the text becomes the first that fits: boolean, integer, float, else text.
        /// </summary>
        public static JValue ParseToParameterDataType(this string value)
        {
            if (bool.TryParse(value, out bool boolValue))
            {
                return new JValue(boolValue);
            }

            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue))
            {
                return new JValue(intValue);
            }

            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatValue))
            {
                return new JValue(floatValue);
            }

            return new JValue(value);
        }

        public static JValue ParseToParameterDataType(this string value, ParameterDataType dataType)
        {
            return dataType switch
            {
                ParameterDataType.FLOAT => new JValue(ParameterUtility.ParseFloatText(value)),
                ParameterDataType.INT => new JValue(ParameterUtility.ParseIntText(value)),
                ParameterDataType.BOOLEAN => new JValue(ParameterUtility.ParseBoolText(value)),
                ParameterDataType.STRING => new JValue(value),
                _ => throw new ArgumentOutOfRangeException(nameof(dataType), dataType, null)
            };
        }

        private static bool IsEmpty(JToken token)
        {
            return token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined;
        }

        private static bool TryGetNumber(JValue value, out float number)
        {
            switch (value.Type)
            {
                case JTokenType.Integer:
                case JTokenType.Float:
                    number = value.Value<float>();
                    return true;
                case JTokenType.Boolean:
                    number = value.Value<bool>() ? 1f : 0f;
                    return true;
                default:
                    number = 0f;
                    return false;
            }
        }

        private static string ToText(JValue value)
        {
            return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }
    }
}
