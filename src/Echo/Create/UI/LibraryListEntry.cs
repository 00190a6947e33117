using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class LibraryListEntry : MonoBehaviour
    {
        private LayoutElement _layout;

        protected virtual void Awake()
        {
            _layout = GetComponent<LayoutElement>();
        }

        public void SetTileSize(float height)
        {
            // Fetched again in case this runs before Awake, e.g. right after instantiation on an
            // inactive object.
            _layout = GetComponent<LayoutElement>();
            _layout.preferredHeight = height;
        }
    }
}
