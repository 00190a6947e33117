// Stand-in for TMPro.TMP_InputField and TMP_InputValidator (TextMesh Pro): text, content type rules, validation and the edit events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        /// <summary>Inserts the character into text at pos (moving pos on) and returns it, or returns '\0' to reject it.</summary>
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum CharacterValidation
        {
            None,
            Digit,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            Regex,
            EmailAddress,
            CustomValidator
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private bool m_Password;
        [SerializeField] private CharacterValidation m_CharacterValidation;
        [SerializeField] private TMP_InputValidator m_InputValidator;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        /// <summary>0 means no limit.</summary>
        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Math.Max(0, value);
        }

        /// <summary>Sets the masking and the character validation that the content type implies, as Unity does.</summary>
        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                m_Password = value == ContentType.Password || value == ContentType.Pin;
                switch (value)
                {
                    case ContentType.IntegerNumber:
                        m_CharacterValidation = CharacterValidation.Integer;
                        break;
                    case ContentType.DecimalNumber:
                        m_CharacterValidation = CharacterValidation.Decimal;
                        break;
                    case ContentType.Alphanumeric:
                        m_CharacterValidation = CharacterValidation.Alphanumeric;
                        break;
                    case ContentType.Name:
                        m_CharacterValidation = CharacterValidation.Name;
                        break;
                    case ContentType.EmailAddress:
                        m_CharacterValidation = CharacterValidation.EmailAddress;
                        break;
                    case ContentType.Pin:
                        m_CharacterValidation = CharacterValidation.Digit;
                        break;
                    case ContentType.Custom:
                        break;
                    default:
                        m_CharacterValidation = CharacterValidation.None;
                        break;
                }
            }
        }

        /// <summary>Setting it makes the content type Custom, as in Unity.</summary>
        public CharacterValidation characterValidation
        {
            get => m_CharacterValidation;
            set
            {
                m_CharacterValidation = value;
                m_ContentType = ContentType.Custom;
            }
        }

        /// <summary>Setting it makes the content type Custom with the CustomValidator validation, as in Unity.</summary>
        public TMP_InputValidator inputValidator
        {
            get => m_InputValidator;
            set
            {
                m_InputValidator = value;
                m_ContentType = ContentType.Custom;
                m_CharacterValidation = CharacterValidation.CustomValidator;
            }
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value = (value ?? "").Replace("\0", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }

            if (value == m_Text)
            {
                return;
            }

            m_Text = value;
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>
        /// Stand-in only: types the characters at the end of the text as a user does (or pastes them): each passes the
        /// character limit and the validation (the custom validator inserts it itself), and each accepted one raises
        /// onValueChanged.
        /// </summary>
        public void TypeText(string input)
        {
            foreach (char typed in input)
            {
                if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit)
                {
                    return;
                }

                string newText = m_Text;
                int position = newText.Length;
                if (m_CharacterValidation == CharacterValidation.CustomValidator && m_InputValidator != null)
                {
                    if (m_InputValidator.Validate(ref newText, ref position, typed) == '\0')
                    {
                        continue;
                    }
                }
                else
                {
                    char accepted = Validate(newText, position, typed);
                    if (accepted == '\0')
                    {
                        continue;
                    }

                    newText = newText.Insert(position, accepted.ToString());
                }

                m_Text = newText;
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Stand-in only: the user presses Enter and the field ends editing (onEndEdit).</summary>
        public void PressEnter() => m_OnEndEdit.Invoke(m_Text);

        /// <summary>The built-in rules of the character validations (Name, Regex and EmailAddress accept all here).</summary>
        private char Validate(string text, int pos, char ch)
        {
            bool isDigit = ch >= '0' && ch <= '9';
            bool leadingMinus = ch == '-' && pos == 0 && !text.Contains("-");
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Digit:
                    return isDigit ? ch : '\0';
                case CharacterValidation.Integer:
                    return isDigit || leadingMinus ? ch : '\0';
                case CharacterValidation.Decimal:
                    bool separator = (ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",");
                    return isDigit || leadingMinus || separator ? ch : '\0';
                case CharacterValidation.Alphanumeric:
                    return isDigit || (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') ? ch : '\0';
                default:
                    return ch;
            }
        }

        public void ForceLabelUpdate() => UpdateLabel();

        /// <summary>The text component shows the text (masked for passwords); the placeholder shows while it is empty.</summary>
        private void UpdateLabel()
        {
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }

            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Password ? new string('*', m_Text.Length) : m_Text;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }
    }
}
