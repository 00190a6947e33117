using System;
using TMPro;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Spreads a pasted code over consecutive input boxes, dropping the trim characters, so each
    /// box takes up to its character limit.
    /// </summary>
    public class InputFieldAutoFiller : MonoBehaviour
    {
        [SerializeField] private TMP_InputField[] _inputFields;
        [SerializeField] private string _trimCharacters = "-";

        private void Awake()
        {
            for (int i = 0; i < _inputFields.Length; i++)
            {
                // Copy of the loop index so each listener keeps its own field index rather than
                // the final loop value.
                int indexOfInputField = i;
                _inputFields[i].onValueChanged.AddListener(newString => { OnInputFieldChanged(indexOfInputField, newString); });
            }
        }

        private void OnInputFieldChanged(int indexOfInputField, string newString)
        {
            TMP_InputField inputField = _inputFields[indexOfInputField];
            string buffer = GUIUtility.systemCopyBuffer;

            // Reacts only when the field holds the start of the clipboard, filled to its limit,
            // and the clipboard is longer than one field.
            if (!buffer.StartsWith(newString))
                return;

            if (newString.Length != inputField.characterLimit)
                return;

            if (buffer.Length <= inputField.characterLimit)
                return;

            // With "-" trimmed, "ABC-DEF-GH" becomes "ABCDEFGH"; three-character boxes get "ABC",
            // "DEF", "GH".
            string correctText = buffer.Replace(_trimCharacters, string.Empty);

            int charactersForCurrentField = Math.Min(correctText.Length, inputField.characterLimit);
            string curTextForCurrentField = correctText.Substring(0, charactersForCurrentField);
            // Setting text without notify keeps these writes from re-entering this handler.
            inputField.SetTextWithoutNotify(curTextForCurrentField);

            string remainder = correctText.Substring(charactersForCurrentField);

            // Fields before the pasted one are left untouched; surplus characters beyond the last
            // field are dropped.
            for (int i = indexOfInputField + 1; i < _inputFields.Length; i++)
            {
                TMP_InputField nextInputField = _inputFields[i];
                charactersForCurrentField = Math.Min(remainder.Length, nextInputField.characterLimit);
                curTextForCurrentField = remainder.Substring(0, charactersForCurrentField);
                nextInputField.SetTextWithoutNotify(curTextForCurrentField);

                remainder = remainder.Substring(charactersForCurrentField);
            }
        }
    }
}
