// Stand-in for TMPro.TMP_Dropdown (TextMesh Pro): options and the chosen value raising onValueChanged; the caption shows it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            // For the engine's copies of the options.
            private OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public List<OptionData> options => m_Options;

        /// <summary>Clamped to the options; unchanged while there are none.</summary>
        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        private void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }

            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>The caption shows the chosen option's text.</summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text ?? "" : "";
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            options.ForEach(text => m_Options.Add(new OptionData(text)));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
