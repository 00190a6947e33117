using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Header items this page asks to show while it is open.
    /// </summary>
    public class CreateMenuPage: MenuPage
    {
        [Header("Header Properties")]
        public bool showMenuButton;
        public bool showOrganisationLogo;
        public bool showEchoMainTitle;
    }
}
