using System;
using System.Globalization;
using Echo.Scenario;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// Converts between stored parameter values and the text shown in scenario editor inputs. Every
    /// failed lookup or unsupported type yields the literal "Missing Data" rather than throwing, so
    /// callers must compare against that string.
    /// </summary>
    public static class CreateInputUtility
    {
        /// <summary>
        /// Floats use the invariant culture so the text round-trips through the invariant parsing
        /// below; a comma decimal separator would make float.Parse fail.
        /// </summary>
        public static string GetTextForFieldValue(this ParameterData data, string fieldName, ParameterDataType dataType)
        {
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    return ParameterUtility.GetFieldValue<float>(data, fieldName).ToString(CultureInfo.InvariantCulture);
                case ParameterDataType.INT:
                    return ParameterUtility.GetFieldValue<int>(data, fieldName).ToString();
                case ParameterDataType.BOOLEAN:
                    return ParameterUtility.GetStringRepresentationOfBoolean(data, fieldName);
                case ParameterDataType.STRING:
                    return ParameterUtility.GetFieldValue<string>(data, fieldName);
                default:
                    return "Missing Data";
            }
        }

        /// <summary>
        /// The type comes from the default parameter data, not from the token, so fieldValue must
        /// hold a value convertible to that type or Value&lt;T&gt; throws.
        /// </summary>
        public static string GetTextForFieldValue(this ConditionContent content,
            ParameterData defaultParameterData)
        {
            var dataType = ParameterUtility.GetParameterDataType(defaultParameterData);
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    return content.fieldValue.Value<float>().ToString(CultureInfo.InvariantCulture);
                case ParameterDataType.INT:
                    return content.fieldValue.Value<int>().ToString();
                case ParameterDataType.BOOLEAN:
                {
                    var value = content.fieldValue.Value<bool>();
                    return ParameterUtility.GetStringRepresentationOfBoolean(defaultParameterData, value);
                }
                case ParameterDataType.STRING:
                    return content.fieldValue.Value<string>();
                default:
                    return "Missing Data";
            }
        }
        
        /// <summary>
        /// Same as the condition overload, but reads newEndValue of the action instead of
        /// fieldValue.
        /// </summary>
        public static string GetTextForFieldValue(this ConditionActionData actionData, ParameterData defaultParameterData)
        {
            var dataType = ParameterUtility.GetParameterDataType(defaultParameterData);
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    return actionData.newEndValue.Value<float>().ToString(CultureInfo.InvariantCulture);
                case ParameterDataType.INT:
                    return actionData.newEndValue.Value<int>().ToString();
                case ParameterDataType.BOOLEAN:
                {
                    var value = actionData.newEndValue.Value<bool>();
                    return ParameterUtility.GetStringRepresentationOfBoolean(defaultParameterData, value);
                }
                case ParameterDataType.STRING:
                    return actionData.newEndValue.Value<string>();
                default:
                    return "Missing Data";
            }
        }

        /// <summary>
        /// Dropdown option 0 means false and option 1 means true; any other index throws, so the
        /// dropdown must have exactly these two options in this order.
        /// </summary>
        public static bool GetUpdatesDefaultBehaviourFromDropdownIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    throw new IndexOutOfRangeException(
                        $"index {index} is out of range for updates default behaviour value.");
            }
        }
        
        /// <summary>
        /// Inverse of GetUpdatesDefaultBehaviourFromDropdownIndex; both must keep the same index
        /// mapping.
        /// </summary>
        public static int GetBehaviourDropdownIndexFromBool(bool updatesDefaultBehaviour)
        {
            return updatesDefaultBehaviour ? 1 : 0;
        }

        /// <summary>
        /// Checks if the input field has to be interactable when setting the duration or speeds inputs.
        /// Returns true if the input has to be interactable.
        /// </summary>
        public static bool GetInteractabilityForDurationOrSpeedInput(ParameterData scenarioData, ParameterDataType dataType)
        {
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    // A boolean float is edited as on or off, so a duration or speed input has no
                    // meaning for it.
                    return ParameterUtility.UsesBooleanFloat(scenarioData) == false;
                case ParameterDataType.INT:
                    return true;
                case ParameterDataType.BOOLEAN:
                    return false;
                case ParameterDataType.STRING:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Returns the absolute distance between start and end, for example start "2.5" and end "1"
        /// give 1.5. Text that does not parse under the invariant culture throws FormatException.
        /// </summary>
        public static float GetDifferenceBetweenStartAndEndValueText(ParameterData scenarioData, string startValueText, string endValueText, ParameterDataType dataType)
        {
            switch (dataType)
            {
                case ParameterDataType.STRING:
                    return 0;
                case ParameterDataType.BOOLEAN:
                    return 0;
                case ParameterDataType.FLOAT:
                {
                    // Boolean floats return 0 before parsing, since their text may be a wildcard
                    // word rather than a number.
                    if (ParameterUtility.UsesBooleanFloat(scenarioData)) return 0f;
                    var startValue = float.Parse(startValueText, CultureInfo.InvariantCulture);
                    return Mathf.Abs(float.Parse(endValueText, CultureInfo.InvariantCulture) - startValue);
                }
                case ParameterDataType.INT:
                {
                    var startValue = int.Parse(startValueText, CultureInfo.InvariantCulture);
                    // The subtraction is done in int and can overflow for values far apart before
                    // Mathf.Abs sees it.
                    return Mathf.Abs(int.Parse(endValueText, CultureInfo.InvariantCulture) - startValue);
                }
            }

            return 0f;
        }

        /// <summary>
        /// Maps the wildcard words "Uit" and "Aan" to the stored float. Requires a "wildcards"
        /// entry in fields; a missing key or non-object value throws instead of returning "Missing
        /// Data".
        /// </summary>
        public static string ConvertWildCardTextToActualValue(this ParameterData scenarioData, ParameterDataType dataType, string text)
        {
            var wildcardsData = (JObject)scenarioData.fields["wildcards"];
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    if (!ParameterWildcards.UsesBooleanFloat(wildcardsData)) return "Missing Data";
                    // With explicit wildcard values the configured false-float and true-float are
                    // used; otherwise off is 0 and on is positive infinity.
                    if (ParameterWildcards.UsesFloatWildcardValues(wildcardsData))
                    {
                        if (text == "Uit")
                        {
                            var falseValue = wildcardsData["false-float"].Value<float>();
                            return falseValue.ToString(CultureInfo.InvariantCulture);
                        }
                        
                        if (text == "Aan")
                        {
                            var trueValue = wildcardsData["true-float"].Value<float>();
                            return trueValue.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        if (text == "Uit")
                        {
                            return 0f.ToString(CultureInfo.InvariantCulture);
                        }
                        
                        if (text == "Aan")
                        {
                            // Written with the invariant culture so it matches the infinity
                            // comparison in ConvertActualValueToWildcardText.
                            return float.PositiveInfinity.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                    
                    return "Missing Data";
                case ParameterDataType.INT:
                case ParameterDataType.BOOLEAN:
                case ParameterDataType.STRING:
                default:
                    return "Missing Data";
            }
        }

        /// <summary>
        /// Looks up the display key and returns its float value as invariant text. Keys are matched
        /// exactly, and values not stored as JSON floats are treated as missing.
        /// </summary>
        public static string ConvertKeyValuePairTextToActualValue(this ParameterData scenarioData, string text)
        {
            var keyValuePairs = (JObject)scenarioData.fields["keyvaluepairs"];
            var success = keyValuePairs.TryGetValue(text, out var valueToken);

            if (!success) return "Missing Data";
            
            if (valueToken.Type == JTokenType.Float)
            {
                return valueToken.Value<float>().ToString(CultureInfo.InvariantCulture);
            }

            return "Missing Data";
        }

        /// <summary>
        /// Reverse of ConvertWildCardTextToActualValue. In the explicit case the text must match
        /// the invariant float string exactly, so "0.50" does not match a false-float of 0.5.
        /// </summary>
        public static string ConvertActualValueToWildcardText(this ParameterData defaultParameterData, ParameterDataType dataType, string text)
        {
            var wildcardsData = (JObject)defaultParameterData.fields["wildcards"];
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    if (!ParameterWildcards.UsesBooleanFloat(wildcardsData)) return "Missing Data";
                    if (ParameterWildcards.UsesFloatWildcardValues(wildcardsData))
                    {
                        var falseValue = wildcardsData["false-float"].Value<float>();
                        if (text == falseValue.ToString(CultureInfo.InvariantCulture))
                        {
                            return "Uit";
                        }
                        
                        var trueValue = wildcardsData["true-float"].Value<float>();
                        if (text == trueValue.ToString(CultureInfo.InvariantCulture))
                        {
                            return "Aan";
                        }
                    }
                    else
                    {
                        // Off is matched numerically, so "0", "0.0" and "-0" all count as off,
                        // while on still needs the exact infinity string.
                        if (float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result) && result == 0f)
                        {
                            return "Uit";
                        }
                        
                        if (text == float.PositiveInfinity.ToString(CultureInfo.InvariantCulture))
                        {
                            return "Aan";
                        }
                    }
                    
                    return "Missing Data";
                case ParameterDataType.INT:
                case ParameterDataType.BOOLEAN:
                case ParameterDataType.STRING:
                default:
                    return "Missing Data";
            }
        }

        /// <summary>
        /// Returns the first key whose float value equals the parsed text. Duplicate values resolve
        /// to whichever key the JObject enumerates first, and integer-typed values are never
        /// matched.
        /// </summary>
        public static string ConvertActualValueToKeyValuePairText(this ParameterData defaultParameterData, string text)
        {
            var keyValuePairs = (JObject)defaultParameterData.fields["keyvaluepairs"];
            foreach (var keyValuePair in keyValuePairs)
            {
                if (keyValuePair.Value.Type == JTokenType.Float)
                {
                    var value = keyValuePair.Value.Value<float>();
                    if (float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result) && value == result)
                    {
                        return keyValuePair.Key;
                    }
                }
            }

            return "Missing Data";
        }

        /// <summary>
        /// Unlike the conversion methods, a missing "wildcards" entry is tolerated here and simply
        /// means no wildcard is used.
        /// </summary>
        public static bool UsesWildcardValue(this ConditionContent content, ParameterData defaultParameterData, ParameterDataType dataType)
        {
            if (!defaultParameterData.fields.TryGetValue("wildcards", out var wildcardData))
            {
                return false;
            }

            var wildcardsData = (JObject)wildcardData;
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    var value = content.fieldValue.Value<float>();
                    // Both the parameter must allow boolean floats and the stored value itself
                    // must be one of the boolean float values.
                    return ParameterWildcards.UsesBooleanFloat(wildcardsData) && ParameterWildcards.IsBooleanFloat(value);
                case ParameterDataType.INT:
                    return false;
                case ParameterDataType.BOOLEAN:
                    return false;
                case ParameterDataType.STRING:
                    return false;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Same check as the condition overload, applied to the new end value of the action.
        /// </summary>
        public static bool UsesWildcardValue(this ConditionActionData actionData, ParameterData defaultParameterData, ParameterDataType dataType)
        {
            if (!defaultParameterData.fields.TryGetValue("wildcards", out var wildcardData))
            {
                return false;
            }

            var wildcardsData = (JObject)wildcardData;
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    var value = actionData.newEndValue.Value<float>();
                    return ParameterWildcards.UsesBooleanFloat(wildcardsData) && ParameterWildcards.IsBooleanFloat(value);
                case ParameterDataType.INT:
                    return false;
                case ParameterDataType.BOOLEAN:
                    return false;
                case ParameterDataType.STRING:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Creates an input field configuration for a parameter data type.
        /// </summary>
        /// <param name="dataType">the parameter data type.</param>
        /// <returns>the input field configuration.</returns>
        public static InputFieldConfiguration GetInputFieldConfiguration(this ParameterDataType dataType)
        {
            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    // Floats get a custom validator so input in scientific notation is accepted,
                    // which a plain decimal content type would reject.
                    return InputFieldConfiguration.CreateCustom<ScientificNotationValidator>();
                case ParameterDataType.INT:
                    return InputFieldConfiguration.CreateBasic(TMP_InputField.ContentType.IntegerNumber);
                case ParameterDataType.BOOLEAN:
                    return InputFieldConfiguration.CreateBasic(TMP_InputField.ContentType.Standard);
                case ParameterDataType.STRING:
                    return InputFieldConfiguration.CreateBasic(TMP_InputField.ContentType.Standard);
                default:
                    return InputFieldConfiguration.CreateBasic(TMP_InputField.ContentType.Standard);
            }
        }
    }
}
