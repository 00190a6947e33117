using UnityEngine;


namespace Echo
{
    /// <summary>
    /// Gives access to the scene's ScreenFader through a property that can be overridden.
    /// </summary>
    public class ScreenSystem : EchoSystem
    {
        [SerializeField] private ScreenFader _screenFader;

        public virtual ScreenFader Fade => _screenFader;
    }
}
