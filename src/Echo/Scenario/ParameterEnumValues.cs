/*
 * Holds fixed option labels and helpers for parameter values: the two boolean labels, the built-in
 * asset name and a none label in two spellings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Echo.Scenario
{
    public class ParameterDataTypeAttribute : PropertyAttribute
    {
        public ParameterDataType Type { get; set; }
    }

    public static class ParameterEnumValues
    {
        public const string DEFAULT_TRUE = "Aan";
        public const string DEFAULT_FALSE = "Uit";

        /// <summary>
        /// Index 0 is the false label and index 1 is the true label.
        /// </summary>
        public static readonly string[] DEFAULT_BOOLEAN_VALUES = new[] { DEFAULT_FALSE, DEFAULT_TRUE };

        public const string BUILD_IN_ASSET_REFERENCE_NAME = "Ingebouwd";
        
        public const string NONE_STRING = "Geen";
        public const string NONE_STRING_EN = "None";
        
        public static List<string> GetDefaultValuesForAssetParameters()
        {
            return new()
            {
                NONE_STRING,
                BUILD_IN_ASSET_REFERENCE_NAME
            };
        }

        public static bool IsBuildInAssetName(string name)
        {
            return name == ParameterEnumValues.BUILD_IN_ASSET_REFERENCE_NAME;
        }

        public static bool IsNoneString(string value)
        {
            // Both the local none label and the English "None" count as none.
            return value == NONE_STRING || value == NONE_STRING_EN;
        }
    }
    
    
}
