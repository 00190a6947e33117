using TMPro;
using UnityEngine;

namespace Echo.Create.UI
{
    /// <summary>
    /// Settings applied to an input field: either a built-in content type, or a custom validator
    /// instance.
    /// </summary>
    public struct InputFieldConfiguration
    {
        public TMP_InputField.ContentType contentType;
        public TMP_InputField.CharacterValidation charactervalidation;
        public TMP_InputValidator customValidator;

        public bool IsCustom => customValidator != null;

        public static InputFieldConfiguration CreateBasic(TMP_InputField.ContentType contentType)
        {
            return new InputFieldConfiguration
            {
                contentType = contentType,
                charactervalidation = TMP_InputField.CharacterValidation.None,
                customValidator = null
            };
        }

        /// <summary>
        /// Creates a new validator ScriptableObject on every call; each configuration owns its own
        /// instance.
        /// </summary>
        public static InputFieldConfiguration CreateCustom<T>() where T : TMP_InputValidator
        {
            return new InputFieldConfiguration
            {
                contentType = TMP_InputField.ContentType.Custom,
                charactervalidation = TMP_InputField.CharacterValidation.CustomValidator,
                customValidator = ScriptableObject.CreateInstance<T>()
            };
        }
    }
}
