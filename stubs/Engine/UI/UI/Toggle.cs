// Stand-in for UnityEngine.UI.Toggle and ToggleGroup (Unity UI): isOn raising onValueChanged, at most one on per group.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public ToggleGroup group
        {
            get => m_Group;
            set => SetToggleGroup(value, true);
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }

            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                // A group that may not be all off keeps this one on.
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }

            // Unity also fades the toggle's graphic before this callback. This stub has no
            // graphic, so only the state and the event change.
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }

            if (setMemberValue)
            {
                m_Group = newGroup;
            }

            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (isOn)
                {
                    newGroup.NotifyToggleOn(this);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get => m_AllowSwitchOff;
            set => m_AllowSwitchOff = value;
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle) => _toggles.Remove(toggle);

        internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (toggle == null || !_toggles.Contains(toggle))
            {
                throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
            }

            foreach (Toggle other in _toggles.ToList())
            {
                if (other == toggle)
                {
                    continue;
                }

                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        internal bool AnyTogglesOn() => _toggles.Any(t => t.isOn);

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool oldAllowSwitchOff = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (Toggle toggle in _toggles.ToList())
            {
                if (sendCallback)
                {
                    toggle.isOn = false;
                }
                else
                {
                    toggle.SetIsOnWithoutNotify(false);
                }
            }

            m_AllowSwitchOff = oldAllowSwitchOff;
        }

        /// <summary>As Unity at start and enable: one toggle on unless switching off is allowed, never more than one.</summary>
        private void EnsureValidState()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && _toggles.Count != 0)
            {
                _toggles[0].isOn = true;
                NotifyToggleOn(_toggles[0]);
            }

            Toggle first = _toggles.FirstOrDefault(t => t.isOn);
            foreach (Toggle toggle in _toggles.Where(t => t.isOn).ToList())
            {
                if (toggle != first)
                {
                    toggle.isOn = false;
                }
            }
        }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }
    }
}
