// Stand-in for UnityEngine.UI.Selectable, Navigation and Button (Unity UI): interactable state, navigation, selection, clicks.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        internal Mode mode => m_Mode;
        internal Selectable selectOnUp => m_SelectOnUp;
        internal Selectable selectOnDown => m_SelectOnDown;
        internal Selectable selectOnLeft => m_SelectOnLeft;
        internal Selectable selectOnRight => m_SelectOnRight;

        internal static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IMoveHandler
    {
        private static readonly List<Selectable> _selectables = new List<Selectable>();
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        /// <summary>
        /// Turning it off here leaves the object selected, unlike Unity's setter, which deselects
        /// it in the current event system.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        /// <summary>Interactable, and no enabled CanvasGroup on it or above it forbids interaction.</summary>
        public bool IsInteractable()
        {
            // A group's ignoreParentGroups does not stop this walk, unlike Unity, so a
            // non-interactable group anywhere above blocks.
            for (Transform current = transform; current != null && m_Interactable; current = current.parent)
            {
                foreach (CanvasGroup group in current.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }

            return m_Interactable;
        }

        public void Select()
        {
            // Unlike Unity, there is no check that the event system is already selecting.
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public Selectable FindSelectableOnUp() => FindInDirection(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public Selectable FindSelectableOnDown() => FindInDirection(m_Navigation.selectOnDown, Navigation.Mode.Vertical, -Vector3.up);
        public Selectable FindSelectableOnLeft() => FindInDirection(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, -Vector3.right);
        public Selectable FindSelectableOnRight() => FindInDirection(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);

        /// <summary>Explicit navigation gives its neighbour; automatic finds the nearest one in that direction.</summary>
        private Selectable FindInDirection(Selectable explicitTarget, Navigation.Mode axis, Vector3 direction)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }

            return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * direction) : null;
        }

        /// <summary>Scored as Unity does (dot over squared distance), from the objects' positions (there is no layout).</summary>
        private Selectable FindSelectable(Vector3 direction)
        {
            float bestScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (Selectable candidate in _selectables)
            {
                if (candidate == this || !candidate.IsInteractable() || candidate.m_Navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }

                Vector3 offset = candidate.transform.position - transform.position;
                float dot = Vector3.Dot(direction.normalized, offset);
                if (dot > 0f && dot / offset.sqrMagnitude > bestScore)
                {
                    bestScore = dot / offset.sqrMagnitude;
                    best = candidate;
                }
            }

            return best;
        }

        /// <summary>Moving selects the neighbour in that direction, if there is an active one.</summary>
        public void OnMove(AxisEventData eventData)
        {
            Selectable target = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Right:
                    target = FindSelectableOnRight();
                    break;
                case MoveDirection.Up:
                    target = FindSelectableOnUp();
                    break;
                case MoveDirection.Left:
                    target = FindSelectableOnLeft();
                    break;
                case MoveDirection.Down:
                    target = FindSelectableOnDown();
                    break;
            }

            if (target != null && target.IsActive())
            {
                eventData.selectedObject = target.gameObject;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            EnsureRectTransform();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _selectables.Add(this);
        }

        protected override void OnDisable()
        {
            _selectables.Remove(this);
            base.OnDisable();
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>Stand-in only: a user's click, which does nothing on an inactive or non-interactable button.</summary>
        public void Click()
        {
            if (IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }
}
