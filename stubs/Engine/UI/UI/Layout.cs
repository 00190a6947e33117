// Stand-in for UnityEngine.UI.LayoutElement and the layout groups (Unity UI): their settings as data; nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;

        public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }

        protected override void Awake()
        {
            base.Awake();
            EnsureRectTransform();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        [SerializeField] private float m_Spacing;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }

        protected override void Awake()
        {
            base.Awake();
            EnsureRectTransform();
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
