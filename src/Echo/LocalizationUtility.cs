using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Echo
{
    public static class LocalizationUtility
    {
        /// <summary>
        /// Tell the text element to use a piece of text from the localization table
        /// </summary>
        public static void SetLocalizedString(this TMP_Text textElement, LocalizedString localizedString)
        {
            // The handle may already be complete, so the result is applied at once instead of
            // waiting for a Completed event.
            AsyncOperationHandle<string> handle = localizedString.GetLocalizedStringAsync();
            if (handle.IsDone)
            {
                UpdateText(handle);
            }
            else
            {
                // The text is written later, whenever the lookup finishes.
                handle.Completed += UpdateText;
            }

            void UpdateText(AsyncOperationHandle<string> finishedOperation)
            {
                textElement.text = finishedOperation.Result;
            }
        }
    }
}
