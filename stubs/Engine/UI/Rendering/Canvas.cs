// Stand-in for UnityEngine.Canvas, CanvasGroup and RenderMode: their settings as data; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private float m_ScaleFactor = 1f;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value; }

        /// <summary>Nothing to rebuild: there is no layout or renderer.</summary>
        public static void ForceUpdateCanvases()
        {
        }

        private void Awake()
        {
            if (!(transform is RectTransform))
            {
                gameObject.AddComponent<RectTransform>();
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }
}
