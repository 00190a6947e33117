using UnityEngine;

namespace Echo
{
    /// <summary>
    /// A page of a menu. Its GameObject is shown while the page is open; the app's page types add
    /// the header items that the menu manager shows with it.
    /// </summary>
    public abstract class MenuPage : MonoBehaviour
    {
    }
}
