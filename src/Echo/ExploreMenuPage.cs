using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Header items this page asks to show while it is open.
    /// </summary>
    public class ExploreMenuPage: MenuPage
    {
        [Header("Header Properties")]
        public bool showMenuButton;
        public bool showEchoMainTitle;
        public bool showOfflineIndicator;
        public bool showBackground;
    }
}
