using System;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Container class for a single checklist entry in the scenario printable.
/// </summary>
public class ParameterEntry : MonoBehaviour
{
    [SerializeField] private TMP_Text parameterName;
    [SerializeField] private TMP_Text parameterValue;

    public string ParameterName { get; private set; }
    public string FieldName { get; private set; }

    public void SetParameterEntryData(string name, JObject fields)
    {
        // Only the first property of the object is read; any further properties are ignored. An
        // empty object gives a null first token, so the cast yields null and the field name lookup
        // then throws.
        JProperty field = (JProperty)fields.First;

        ParameterName = name;
        FieldName = field.Name;

        parameterName.text = name;
        parameterValue.text = GetTextFieldValue(field);
    }

    public void SetFieldValue(JValue value)
    {
        parameterValue.text = GetTextFieldValue(value);
    }

    /// <summary>
    /// Converts the actual value to a string.
    /// </summary>
    private string GetTextFieldValue(JProperty property)
    {
        JTokenType type = property.Value.Type;

        // Only the four primitive token types are shown; null, arrays, objects, dates and other
        // types become an empty string.
        switch (type)
        {
            case JTokenType.Integer:
                // Integers outside the int range throw here instead of being shown.
                return property.Value.Value<int>().ToString();
            case JTokenType.Float:
                // Float values are narrowed to float and formatted with the current culture, so
                // the decimal separator follows the device locale.
                return property.Value.Value<float>().ToString();
            case JTokenType.String:
                return property.Value.Value<string>();
            case JTokenType.Boolean:
                return property.Value.Value<bool>().ToString();
            default:
                return string.Empty;
        }
    }

    private string GetTextFieldValue(JValue value)
    {
        // Unlike the property overload, every token type is shown here, including null as an empty
        // string.
        return value.ToString();
    }
}
