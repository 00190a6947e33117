using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Menu of Echo Guide: its pages, the header they ask for and the popup its screens share.
    /// </summary>
    public class GuideMenuManager : MenuManager<GuideMenuPage>
    {
        [Header("Header Items")]
        [SerializeField] private GameObject _menuButton;
        [SerializeField] private GameObject _sessionId;
        [SerializeField] private GameObject _organisationLogo;
        [SerializeField] private GameObject _echoMainTitle;
        [SerializeField] private GameObject _offlineIndicator;

        protected override void ShowHeader(GuideMenuPage page)
        {
            ShowHeaderItem(_menuButton, page.showMenuButton);
            ShowHeaderItem(_sessionId, page.showSessionId);
            ShowHeaderItem(_organisationLogo, page.showOrganisationLogo);
            ShowHeaderItem(_echoMainTitle, page.showEchoMainTitle);
            ShowHeaderItem(_offlineIndicator, page.showOfflineIndicator);
        }
    }
}
