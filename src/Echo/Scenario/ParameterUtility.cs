using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Reads, converts and compares parameter values stored as JSON fields, and scales numbers for
    /// display.
    /// </summary>
    public static class ParameterUtility
    {
        /// <summary>
        /// Absolute tolerance for EQUALS and NOT_EQUALS, so 1.004 equals 1.0 but 1.02 does not.
        /// </summary>
        private const float PARAMETER_FLOAT_COMPARE_TOLERANCE = 0.01f;

        public static bool IsValueChangeType(this ChangeType type)
        {
            return type is ChangeType.INITIALIZATION_VALUE
                or ChangeType.SCENARIO_VALUE
                or ChangeType.USER_VALUE
                or ChangeType.INTERPOLATION_VALUE
                or ChangeType.LOCAL_VALUE
                or ChangeType.CONDITION_VALUE
                or ChangeType.LOCAL_CONDITION_VALUE;
        }

        public static bool IsActionChangeType(this ChangeType type)
        {
            return type is ChangeType.SCENARIO_ACTION
                or ChangeType.CONDITION_ACTION
                or ChangeType.USER_ACTION
                or ChangeType.FALLBACK_ACTION;
        }

        public static bool IsLocalChange(this ChangeType type)
        {
            return type is ChangeType.LOCAL_VALUE
                or ChangeType.INTERPOLATION_VALUE
                or ChangeType.LOCAL_CONDITION_VALUE;
        }

        public static bool IsEvaluatableChange(this ChangeType type)
        {
            return type is ChangeType.SCENARIO_VALUE
                or ChangeType.USER_VALUE
                or ChangeType.INTERPOLATION_VALUE
                or ChangeType.CONDITION_VALUE
                or ChangeType.LOCAL_CONDITION_VALUE;
        }

        /// <summary>
        /// Returns the first parameter whose title matches exactly; a null parameter list counts as
        /// not found.
        /// </summary>
        public static bool GetDataFromInteractableData(InteractableData data, string parameterTitle, out ParameterData parameterData)
        {
            parameterData = default;
            List<ParameterData> parameters = data.interactableContent.parameters;

            if (parameters == null)
            {
                return false;
            }

            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].title == parameterTitle)
                {
                    parameterData = parameters[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same lookup as above, but a null parameter list here throws instead of returning false.
        /// </summary>
        public static bool GetDataFromInteractableContent(ParameterInstance parameter, InteractableContent content, out ParameterData parameterData)
        {
            parameterData = default;
            List<ParameterData> parameters = content.parameters;

            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].title == parameter.Title)
                {
                    parameterData = parameters[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unparsable input returns 0, so "abc" and "0" give the same result. NumberStyles.Any
        /// accepts thousands separators and currency symbols in invariant form.
        /// </summary>
        public static float ParseFloatText(string text)
        {
            if (float.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out float value))
            {
                return value;
            }
            return 0f;
        }

        /// <summary>
        /// Like ParseFloatText, but decimal keeps exact base-10 digits; failure returns 0.
        /// </summary>
        public static decimal ParseDecimalText(string text)
        {
            if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal value))
            {
                return value;
            }
            return 0.0m;
        }

        /// <summary>
        /// Only plain integers in invariant form are accepted, so "1.5" and "1,000" both return 0.
        /// A null text throws on the Length check.
        /// </summary>
        public static int ParseIntText(string text)
        {
            if (text.Length == 0)
            {
                return 0;
            }

            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// bool.TryParse accepts "true"/"false" in any casing; anything else, including the display
        /// strings "Aan"/"Uit", returns false.
        /// </summary>
        public static bool ParseBoolText(string text)
        {
            if (text.Length == 0)
            {
                return false;
            }

            if (bool.TryParse(text, out bool value))
            {
                return value;
            }

            return false;
        }

        /// <summary>
        /// A missing "generatesUserValues" field means false; a present but non-boolean value
        /// throws.
        /// </summary>
        public static bool GeneratesUserValues(this ParameterData defaultData)
        {
            if (!defaultData.fields.TryGetValue("generatesUserValues", out var generates))
            {
                return false;
            }

            return generates.Value<bool>();
        }

        public static bool UsesBooleanFloat(this ParameterData scenarioData)
        {
            if (!scenarioData.fields.TryGetValue("wildcards", out var wildcards))
            {
                return false;
            }

            // The cast throws if "wildcards" is present but not a JSON object.
            return ParameterWildcards.UsesBooleanFloat((JObject)wildcards);
        }

        /// <summary>
        /// Currently true only for the boolean-float wildcard; a wildcards object without it
        /// returns false.
        /// </summary>
        public static bool UsesWildcardConfiguration(this ParameterData defaultData)
        {
            if (!defaultData.fields.TryGetValue("wildcards", out var wildcards))
            {
                return false;
            }

            if (ParameterWildcards.UsesBooleanFloat((JObject)wildcards))
            {
                return true;
            }

            return false;
        }

        public static bool UsesKeyValuePairConfiguration(this ParameterData defaultData)
        {
            return defaultData.fields.ContainsKey("keyvaluepairs");
        }

        public static bool UsesEnumValues(this ParameterData defaultData)
        {
            return defaultData.fields.ContainsKey("enumvalues");
        }

        /// <summary>
        /// Precondition: "enumvalues" exists and is an array of string values, otherwise the lookup
        /// or casts throw.
        /// </summary>
        public static string[] GetEnumValues(this ParameterData defaultData)
        {
            JArray array = (JArray)defaultData.fields["enumvalues"];

            var names = new string[array.Count];
            for (int i = 0; i < names.Length; i++)
            {
                var jValue = (JValue)array[i];
                names[i] = jValue.Value<string>();
            }

            return names;
        }

        public static string[] GetWildcardDropdownOptions(this ParameterData defaultParameterData, ParameterDataType dataType)
        {
            JObject wildcardFields = (JObject)defaultParameterData.fields["wildcards"];

            // Only FLOAT has a wildcard option list; every other type gets a single placeholder
            // entry.
            return dataType switch
            {
                ParameterDataType.FLOAT => ParameterWildcards.UsesBooleanFloat(wildcardFields)
                    ? ParameterEnumValues.DEFAULT_BOOLEAN_VALUES
                    : new[] { "Missing Data" },
                _ => new[] { "Missing Data" }
            };
        }

        /// <summary>
        /// Dropdown options are the property names of "keyvaluepairs", in JSON order; the values
        /// are not used here.
        /// </summary>
        public static string[] GetKeyValuePairDropdownOptions(this ParameterData defaultParameterData)
        {
            return ((JObject)defaultParameterData.fields["keyvaluepairs"])
                .Properties()
                .Select(p => p.Name)
                .ToArray();
        }

        /// <summary>
        /// Overwrites or adds the field. JValue accepts only primitive-like values, so other types
        /// are logged and the field stays as before.
        /// </summary>
        public static void SetFieldValue(this ParameterData data, string fieldName, object value)
        {
            try
            {
                data.fields[fieldName] = new JValue(value);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error setting field value. field: {fieldName}, parameter:{data.title}. Error: {e.Message}");
            }
        }

        /// <summary>
        /// Converts "defaultValue" to the CLR type of dataType, e.g. a stored 3 with FLOAT yields
        /// 3.0f. Any failure, including a missing field, returns null rather than throwing.
        /// </summary>
        public static JValue GetDefaultJValue(this ParameterData defaultData, ParameterDataType dataType)
        {
            try
            {
                var defaultValue = defaultData.fields["defaultValue"];
                switch (dataType)
                {
                    case ParameterDataType.FLOAT:
                        return new JValue(defaultValue.Value<float>());
                    case ParameterDataType.INT:
                        return new JValue(defaultValue.Value<int>());
                    case ParameterDataType.BOOLEAN:
                        return new JValue(defaultValue.Value<bool>());
                    case ParameterDataType.STRING:
                        return new JValue(defaultValue.Value<string>());
                    default:
                        throw new ArgumentOutOfRangeException(nameof(dataType), dataType, null);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing default value. parameter: {defaultData.title}, Error: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Only FLOAT changes get a one-second fallback duration by default; other types switch
        /// immediately.
        /// </summary>
        public static float GetDefaultFallbackDuration(ParameterDataType dataType)
        {
            return dataType switch
            {
                ParameterDataType.FLOAT => 1f,
                _ => 0f
            };
        }

        /// <summary>
        /// A missing field or a failed conversion logs and returns default(T), so 0/false/null
        /// cannot be told apart from a stored value.
        /// </summary>
        public static T GetFieldValue<T>(this ParameterData data, string fieldName)
        {
            try
            {
                return data.fields[fieldName].Value<T>();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing field value. field: {fieldName}, parameter:{data.title}, fields: {data.fields}. Error: {e.Message}");
                return default;
            }
        }

        public static T GetStartValue<T>(this ScenarioActionData data)
        {
            try
            {
                return data.startValue.Value<T>();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing start value. parameter: {data.parameterTitle}, interactable: {data.interactableIdentifier}. Error: {e.Message}");
                return default;
            }
        }

        public static T GetEndValue<T>(this ScenarioActionData data)
        {
            try
            {
                return data.endValue.Value<T>();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing end value. parameter: {data.parameterTitle}, interactable: {data.interactableIdentifier}. Error: {e.Message}");
                return default;
            }
        }

        public static T GetNewEndValue<T>(this ConditionActionData data)
        {
            try
            {
                return data.newEndValue.Value<T>();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing end value. parameter: {data.parameterTitle}, interactable: {data.interactableIdentifier}. Error: {e.Message}");
                return default;
            }
        }

        public static T GetNewEndValue<T>(this FallbackActionData data)
        {
            try
            {
                return data.newEndValue.Value<T>();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing end value. parameter: {data.newEndValue}. Error: {e.Message}");
                return default;
            }
        }

        /// <summary>
        /// Looks up the boolean in fieldName, then shows it with the parameter's labels.
        /// </summary>
        public static string GetStringRepresentationOfBoolean(this ParameterData defaultData, string fieldName)
        {
            bool value = GetFieldValue<bool>(defaultData, fieldName);
            return GetStringRepresentationOfBoolean(defaultData, value);
        }

        /// <summary>
        /// With exactly two "enumvalues", index 0 is the false label and index 1 the true label.
        /// Otherwise the Dutch defaults "Uit"/"Aan" are used.
        /// </summary>
        public static string GetStringRepresentationOfBoolean(this ParameterData defaultData, bool value)
        {
            string StringRepresentation(string falseString, string trueString)
            {
                return value ? trueString : falseString;
            }

            if (defaultData.fields.TryGetValue("enumvalues", out var enumValuesJToken))
            {
                var jArray = (JArray)enumValuesJToken;
                if (jArray.Count != 2)
                {
                    Debug.LogError("Error parsing boolean representation. Enum value count is not 2. parameter: " + defaultData.title);
                    return StringRepresentation("Uit", "Aan");
                }

                var offString = jArray[0].Value<string>();
                var onString = jArray[1].Value<string>();
                return StringRepresentation(offString, onString);
            }

            return StringRepresentation("Uit", "Aan");
        }

        /// <summary>
        /// Inverse of GetStringRepresentationOfBoolean. Labels must match exactly (case-sensitive);
        /// unknown text logs and returns false.
        /// </summary>
        public static bool GetBooleanRepresentationOfString(this ParameterData defaultData, string stringValue)
        {
            if (defaultData.fields.TryGetValue("enumvalues", out var enumValuesJToken))
            {
                var jArray = (JArray)enumValuesJToken;
                if (jArray.Count != 2)
                {
                    Debug.LogError("Error parsing boolean representation. Enum value count is not 2. parameter: " + defaultData.title);
                    return false;
                }

                var offString = jArray[0].Value<string>();
                var onString = jArray[1].Value<string>();

                // The true label is checked first, so if both labels are equal the result is true.
                if (stringValue == onString)
                {
                    return true;
                }

                if (stringValue == offString)
                {
                    return false;
                }

                Debug.LogError($"Error parsing boolean representation. String value is not '{offString}' or '{onString}'. parameter: {defaultData.title}, value: {stringValue}");
                return false;
            }

            if (stringValue == "Aan")
            {
                return true;
            }

            if (stringValue == "Uit")
            {
                return false;
            }

            Debug.LogError($"Error parsing boolean representation. String value is not 'Aan' or 'Uit'. parameter: {defaultData.title}, value: {stringValue}");
            return false;
        }

        /// <summary>
        /// The stored int is cast directly, so an out-of-range number gives an undefined enum value
        /// rather than an error. Parse failures fall back to FLOAT.
        /// </summary>
        public static ParameterDataType GetParameterDataType(this ParameterData defaultData)
        {
            try
            {
                return (ParameterDataType)defaultData.fields["dataType"].Value<int>();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing data type. parameter: {defaultData.title}, Error: {e.Message}");
                return ParameterDataType.FLOAT;
            }
        }

        public static bool GetConfigurable(this ParameterData defaultData)
        {
            try
            {
                return defaultData.fields["configurable"].Value<bool>();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing configurable. parameter: {defaultData.title}, Error: {e.Message}");
                return false;
            }
        }

        public static bool GetUsesMediaBrowser(this ParameterData defaultData)
        {
            return GetMediaUsage(defaultData) != ParameterMediaUsage.NONE;
        }

        public static ParameterMediaUsage GetMediaUsage(this ParameterData defaultData)
        {
            try
            {
                return (ParameterMediaUsage)defaultData.fields["mediaUsage"].Value<int>();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing media usage. parameter: {defaultData.title}, Error: {e.Message}");
                return ParameterMediaUsage.NONE;
            }
        }

        /// <summary>
        /// Absolute value is taken before formatting. A custom format overrides decimals and
        /// removeDecimalDot entirely.
        /// </summary>
        public static string GetFloatText(this float value, FloatTextOptions options)
        {
            if (options.useAbsoluteValue && value < 0f)
            {
                value = -value;
            }

            if (options.useCustomStringFormat)
            {
                return value.ToString(options.customStringFormat, CultureInfo.InvariantCulture);
            }

            // The requested decimals are always kept; removeDecimalDot only strips the dot below,
            // e.g. 2.65 with 2 decimals gives "265".
            string format = $"F{options.decimals}";
            string result = value.ToString(format, CultureInfo.InvariantCulture);

            if (options.removeDecimalDot)
            {
                result = result.Replace(".", "");
            }

            return result;
        }

        public static bool CompareFloatValues(this float lhs, float rhs, ComparisonOperator comparisonOperator)
        {
            switch (comparisonOperator)
            {
                case ComparisonOperator.EQUALS:
                    // Strict inequalities: a difference of exactly the tolerance is neither equal
                    // nor not-equal. Ordering comparisons use no tolerance.
                    return Math.Abs(lhs - rhs) < PARAMETER_FLOAT_COMPARE_TOLERANCE;
                case ComparisonOperator.NOT_EQUALS:
                    return Math.Abs(lhs - rhs) > PARAMETER_FLOAT_COMPARE_TOLERANCE;
                case ComparisonOperator.GREATER_THAN:
                    return lhs > rhs;
                case ComparisonOperator.LESS_THAN:
                    return lhs < rhs;
                case ComparisonOperator.GREATER_THAN_OR_EQUAL_TO:
                    return lhs >= rhs;
                case ComparisonOperator.LESS_THAN_OR_EQUAL_TO:
                    return lhs <= rhs;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps the instance value onto the component range; an unknown method yields 0.
        /// </summary>
        public static float ScaleFloat(FloatInstance instance, ScalingMethod method, float componentMin = 0f, float componentMax = 1f)
        {
            return method switch
            {
                ScalingMethod.LINEAR => ScaleFloatLinear(instance, componentMin, componentMax),
                ScalingMethod.LOGARITHMIC => ScaleFloatLogarithmic(instance, componentMin, componentMax),
                _ => 0f
            };
        }

        /// <summary>
        /// Normalizes in log10 space, e.g. min 1, max 100, current 10 gives 0.5 of the component
        /// range. Zero is mapped to log 0 (same as 1), negatives give NaN, and min == max divides
        /// by zero.
        /// </summary>
        public static float ScaleFloatLogarithmic(FloatInstance instance, float componentMin, float componentMax)
        {
            float instanceMin = instance.minValue;
            float instanceMax = instance.maxValue;
            float current = instance.currentValue;

            float logCurrent = current == 0 ? 0 : Mathf.Log10(current);
            float logInstanceMin = instanceMin == 0 ? 0 : Mathf.Log10(instanceMin);
            float logInstanceMax = instanceMax == 0 ? 0 : Mathf.Log10(instanceMax);

            float normalizedValue = (logCurrent - logInstanceMin) / (logInstanceMax - logInstanceMin);

            return normalizedValue * (componentMax - componentMin) + componentMin;
        }

        public static float ScaleFloatLinear(FloatInstance instance, float componentMin, float componentMax)
        {
            float instanceMin = instance.minValue;
            float instanceMax = instance.maxValue;
            float current = instance.currentValue;

            // InverseLerp clamps to 0..1 and returns 0 when min equals max, so out-of-range values
            // pin to the component ends.
            float normalizedValue = Mathf.InverseLerp(instanceMin, instanceMax, current);

            return Mathf.Lerp(componentMin, componentMax, normalizedValue);
        }

        /// <summary>
        /// Piecewise-linear mapping through consecutive point pairs of each segment. The first pair
        /// that contains the value wins, checked in array order. Example: pair (0→0, 10→100) maps
        /// 2.5 to 25. A value outside every pair is returned unchanged.
        /// </summary>
        public static float ScaleFloatSegmented(float value, InstanceGraphicValueSegment[] segments)
        {
            static bool IsBetween(double valueToCheck, double lowerBound, double upperBound)
            {
                return valueToCheck >= Math.Min(lowerBound, upperBound) && valueToCheck <= Math.Max(lowerBound, upperBound);
            }

            foreach (var segment in segments)
            {
                var segmentValues = segment.values;
                for (int i = 0; i < segmentValues.Length; i++)
                {
                    var first = segmentValues[i];

                    // The last point has no successor to pair with.
                    if (i + 1 == segmentValues.Length)
                    {
                        continue;
                    }

                    var last = segmentValues[i + 1];

                    if (IsBetween(value, first.instanceValue, last.instanceValue))
                    {
                        float normalFirstGfxValue = first.graphicValue;
                        float normalizedRange = last.graphicValue - normalFirstGfxValue;
                        float progress = Mathf.InverseLerp(first.instanceValue, last.instanceValue, value);
                        float normalizedProgressedValue = normalizedRange * progress;
                        float progressedValue = normalFirstGfxValue + normalizedProgressedValue;

                        return progressedValue;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Uses the invariant culture so the decimal point is always "." and cannot clash with the
        /// "," separator.
        /// </summary>
        public static string Vector2ToString(Vector2 vector)
        {
            const string INVARIANT_COMMA = ",";
            string x = vector.x.ToString(CultureInfo.InvariantCulture);
            string y = vector.y.ToString(CultureInfo.InvariantCulture);
            return x + INVARIANT_COMMA + y;
        }

        /// <summary>
        /// Expects exactly the Vector2ToString format "x,y". Null or empty gives zero; fewer tokens
        /// or bad numbers throw.
        /// </summary>
        public static Vector2 StringToVector2(string vectorString)
        {
            if (string.IsNullOrEmpty(vectorString))
            {
                return default;
            }

            string[] tokens = vectorString.Split(",");
            Vector2 vector;
            vector.x = float.Parse(tokens[0], CultureInfo.InvariantCulture);
            vector.y = float.Parse(tokens[1], CultureInfo.InvariantCulture);
            return vector;
        }

        public static string Vector3ToString(Vector3 vector)
        {
            const string INVARIANT_COMMA = ",";
            string x = vector.x.ToString(CultureInfo.InvariantCulture);
            string y = vector.y.ToString(CultureInfo.InvariantCulture);
            string z = vector.z.ToString(CultureInfo.InvariantCulture);
            return x + INVARIANT_COMMA + y + INVARIANT_COMMA + z;
        }

        /// <summary>
        /// Expects "x,y,z" as produced by Vector3ToString; null or empty gives zero, malformed
        /// input throws.
        /// </summary>
        public static Vector3 StringToVector3(string vectorString)
        {
            if (string.IsNullOrEmpty(vectorString))
            {
                return default;
            }

            string[] tokens = vectorString.Split(",");
            Vector3 vector;
            vector.x = float.Parse(tokens[0], CultureInfo.InvariantCulture);
            vector.y = float.Parse(tokens[1], CultureInfo.InvariantCulture);
            vector.z = float.Parse(tokens[2], CultureInfo.InvariantCulture);
            return vector;
        }

        public static string RectToString(Rect rect)
        {
            const string Comma = ",";
            string x = rect.x.ToString(CultureInfo.InvariantCulture);
            string y = rect.y.ToString(CultureInfo.InvariantCulture);
            string width = rect.width.ToString(CultureInfo.InvariantCulture);
            string height = rect.height.ToString(CultureInfo.InvariantCulture);
            return x + Comma + y + Comma + width + Comma + height;
        }

        /// <summary>
        /// Expects "x,y,width,height" as produced by RectToString; null or empty gives an empty
        /// rect, malformed input throws.
        /// </summary>
        public static Rect StringToRect(string rectString)
        {
            if (string.IsNullOrEmpty(rectString))
            {
                return default;
            }

            string[] tokens = rectString.Split(",");
            return new Rect
            {
                x = float.Parse(tokens[0], CultureInfo.InvariantCulture),
                y = float.Parse(tokens[1], CultureInfo.InvariantCulture),
                width = float.Parse(tokens[2], CultureInfo.InvariantCulture),
                height = float.Parse(tokens[3], CultureInfo.InvariantCulture)
            };
        }
    }
}
