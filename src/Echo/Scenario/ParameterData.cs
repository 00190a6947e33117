/*
 * Describes a parameter as a title plus a free-form JSON object of fields, and builds the
 * scenario-side fields from a parameter's default definition. CreateScenarioData reads the
 * default's data type and its defaultValue field. It then emits a fixed set of fields that use
 * that value as both start and end.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    [Serializable]
    public struct ParameterData
    {
        public string title;
        public JObject fields;

        public const string WILDCARDS_FIELD_NAME = "wildcards";
        public const string ENUM_FIELD_NAME = "enumvalues";
        public const string KEY_VALUE_PAIR_FIELD_NAME = "keyvaluepairs";
        public const string MEDIA_USAGE_FIELD_NAME = "mediaUsage";
        public const string GENERATES_USER_VALUES_FIELD_NAME = "generatesUserValues";

        public const int GUIDE_CONTROLLER_ACTOR_NUMBER = 1;
        

        public ParameterData DeepCopy()
        {
            // The JObject copy constructor clones the tokens, so edits to the copy do not reach
            // the original fields.
            return new ParameterData()
            {
                title = title,
                fields = new JObject(fields),
            };
        }

        public static ParameterData CreateScenarioData(ParameterData defaultParameterData)
        {
            ParameterDataType dataType = ParameterUtility.GetParameterDataType(defaultParameterData);

            switch (dataType)
            {
                case ParameterDataType.FLOAT:
                    return CreateDefaultScenarioData<float>(defaultParameterData);
                
                case ParameterDataType.INT:
                    return CreateDefaultScenarioData<int>(defaultParameterData);
                
                case ParameterDataType.BOOLEAN:
                    return CreateDefaultScenarioData<bool>(defaultParameterData);
                
                case ParameterDataType.STRING:
                    return CreateDefaultScenarioData<string>(defaultParameterData);
                
                // Any data type other than the four above throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static ParameterData CreateDefaultScenarioData<T>(ParameterData defaultParameterData)
        {
            T defaultValue = ParameterUtility.GetFieldValue<T>(defaultParameterData, "defaultValue");
            
            // Both ends start at the default, with zero duration and delay and a speed of 1; a
            // default of 5 gives startValue 5 and endValue 5.
            return new ParameterData()
            {
                title = defaultParameterData.title,
                fields = new JObject()
                {
                    ["startValue"] = new JValue(defaultValue),
                    ["endValue"] = new JValue(defaultValue),
                    ["duration"] = 0f,
                    ["speed"] = 1f,
                    ["delay"] = 0f,
                }
            };
        }
    }
}
