using UnityEngine;

namespace Echo
{
    public class ExploreScreenSystem : ScreenSystem
    {
        [SerializeField]
        private ScreenFader _vRScreenFader = null;

        /// <summary>
        /// Picks the fader matching the current mode; an unknown mode returns null.
        /// </summary>
        public override ScreenFader Fade
        {
            get
            {
                switch (EchoExplore.CurrentExploreMode)
                {
                    case ExploreMode.Desktop:
                        return base.Fade;
                    case ExploreMode.VR:
                        return _vRScreenFader;
                }
                return null;
            }
        }
    }
}
