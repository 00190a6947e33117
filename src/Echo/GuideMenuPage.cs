using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Header items this page asks to show, including the session id.
    /// </summary>
    public class GuideMenuPage: MenuPage
    {
        [Header("Header Properties")]
        public bool showMenuButton;
        public bool showSessionId;
        public bool showOrganisationLogo; 
        public bool showEchoMainTitle;
        public bool showOfflineIndicator;
    }
}
