// Stand-in for UnityEngine.EventSystems (Unity UI): UIBehaviour, EventSystem and its selection, the event data types.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public bool IsActive() => isActiveAndEnabled;

        /// <summary>UI objects carry a RectTransform, as Unity's [RequireComponent(typeof(RectTransform))] gives them.</summary>
        internal RectTransform EnsureRectTransform()
        {
            return transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
        }
    }

    /// <summary>The first enabled EventSystem is current; it holds the selected object. No input module runs here.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _eventSystems = new List<EventSystem>();
        /// <summary>
        /// Nothing ever selects this here: in Unity the input module selects it when it activates,
        /// and none runs in this stub.
        /// </summary>
        [SerializeField] private GameObject m_FirstSelected;
        private GameObject _currentSelected;

        public static EventSystem current => _eventSystems.Count > 0 ? _eventSystems[0] : null;

        public GameObject firstSelectedGameObject
        {
            get => m_FirstSelected;
            set => m_FirstSelected = value;
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public void SetSelectedGameObject(GameObject selected) => _currentSelected = selected;

        /// <summary>No select or deselect handlers run here: nothing in the code handles them.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => _currentSelected = selected;

        protected override void OnEnable()
        {
            base.OnEnable();
            _eventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            _eventSystems.Remove(this);
            base.OnDisable();
        }
    }

    public class BaseEventData
    {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            _eventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get => _eventSystem != null ? _eventSystem.currentSelectedGameObject : null;
            set => _eventSystem.SetSelectedGameObject(value, this);
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerDrag { get; set; }
        public List<GameObject> hovered { get; } = new List<GameObject>();
    }

    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public MoveDirection moveDir { get; set; }
    }
}
