using UnityEngine.Localization;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Whether a menu may be left; when not, the title and text feed the blocking popup.
    /// </summary>
    public struct MenuExitConditionData
    {
        public bool canExit;
        public LocalizedString popupTitle;
        public LocalizedString popupText;

        /// <summary>
        /// Popup strings stay null because no popup is needed.
        /// </summary>
        public static MenuExitConditionData CreateExitOk() => new MenuExitConditionData
        {
            canExit = true,
            popupTitle = null,
            popupText = null
        };

        /// <summary>
        /// Blocks the exit and carries the localized popup title and text.
        /// </summary>
        public static MenuExitConditionData CreateExitNotOk(LocalizedString popupTitle, LocalizedString popupText) => new MenuExitConditionData
        {
            canExit = false,
            popupTitle = popupTitle,
            popupText = popupText
        };
    }
}
