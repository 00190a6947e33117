using UnityEngine;
using UnityEngine.UI;

namespace Echo
{
    /// <summary>
    /// Yieldable wait that ends once every image reaches full (fade in) or zero (fade out) alpha.
    /// </summary>
    public class RawImageFadeOperation : CustomYieldInstruction
    {
        private readonly float _targetAlpha;
        private readonly RawImage[] _images;

        public override bool keepWaiting => !IsDone;

        public bool IsDone
        {
            get
            {
                foreach (var image in _images)
                {
                    // Exact comparison, so the fade must set alpha exactly to 0 or 1 or waiting
                    // never ends.
                    if (image.color.a != _targetAlpha)
                        return false;
                }

                return true;
            }
        }

        public RawImageFadeOperation(RawImage[] images, bool fadeIn)
        {
            _images = images;
            _targetAlpha = fadeIn ? 1 : 0;
        }
    }
}
