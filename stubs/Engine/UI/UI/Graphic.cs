// Stand-in for UnityEngine.UI.Graphic, Image and RawImage (Unity UI): what they show, held as data; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color { get => m_Color; set => m_Color = value; }

        public RectTransform rectTransform => EnsureRectTransform();

        /// <summary>Nothing to rebuild: there is no renderer.</summary>
        public void SetAllDirty()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            EnsureRectTransform();
        }
    }

    public class Image : Graphic
    {
        public enum OriginVertical
        {
            Bottom,
            Top
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private int m_FillOrigin;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        /// <summary>An Origin... value as int, as Unity keeps it.</summary>
        public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}
