// Stand-in for UnityEngine.UI.Slider, Scrollbar and ScrollRect (Unity UI): clamped values raising onValueChanged; no layout.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value != newValue)
            {
                m_Value = newValue;
                if (sendCallback)
                {
                    m_OnValueChanged.Invoke(newValue);
                }
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Size = 0.2f;

        /// <summary>The visible share of the content (1 = all of it fits), set by whoever lays the content out.</summary>
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
    }

    /// <summary>Holds its content and viewport, whose children the code adds and removes; nothing scrolls.</summary>
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

        /// <summary>0..1 per axis; (0, 1) is the top left.</summary>
        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set => m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
        }

        protected override void Awake()
        {
            base.Awake();
            EnsureRectTransform();
        }
    }
}
