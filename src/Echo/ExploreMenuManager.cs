using System;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Menu of Echo Explore: its pages, the header they ask for, the shared popups and the header's
    /// back button.
    /// </summary>
    public class ExploreMenuManager : MenuManager<ExploreMenuPage>
    {
        [Header("Header Items")]
        [SerializeField] private GameObject _menuButton;
        [SerializeField] private GameObject _echoMainTitle;
        [SerializeField] private GameObject _offlineIndicator;
        [SerializeField] private GameObject _background;

        public IntroductionContent introductionPopup;

        /// <summary>
        /// Raised by the back button; a screen that listens takes over what back means while it is
        /// shown.
        /// </summary>
        public event Action onBack;

        public void Back()
        {
            if (onBack != null)
            {
                onBack.Invoke();
            }
            else
            {
                PreviousPage();
            }
        }

        protected override void ShowHeader(ExploreMenuPage page)
        {
            ShowHeaderItem(_menuButton, page.showMenuButton);
            ShowHeaderItem(_echoMainTitle, page.showEchoMainTitle);
            ShowHeaderItem(_offlineIndicator, page.showOfflineIndicator);
            ShowHeaderItem(_background, page.showBackground);
        }
    }
}
