using System;
using System.Linq;
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Value input of the scenario editor in the form its parameter asks for: a text field with the
    /// rules of the data type, or a dropdown of the parameter's options (wildcards, key-value pairs,
    /// boolean labels, enum values). A toggle switches a wildcard parameter between a typed value
    /// and its wildcards, and media parameters get a media browser button. Edits leave through
    /// onValueEdited as the text of the value to store.
    /// </summary>
    public class CreateDynamicInputField : MonoBehaviour
    {
        private enum OptionKind
        {
            None,
            Wildcards,
            KeyValuePairs,
            Boolean,
            EnumValues
        }

        [Header("Components")]
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private TMP_Dropdown _dropdown;
        [SerializeField] private Toggle _wildcardToggle;
        [SerializeField] private Button _mediaBrowserButton;

        [Header("Events")]
        public UnityEvent<string> onValueEdited = new UnityEvent<string>();

        public event Action<ParameterInputFieldType> WildcardConfigurationChanged;
        public event Action MediaBrowserButtonPressed;

        private ParameterData _parameterData;
        private ParameterDataType _dataType;
        private OptionKind _optionKind;
        private bool _showsOptions;
        private bool _awaitsMediaBrowser;

        private void OnEnable()
        {
            _inputField.onEndEdit.AddListener(OnInputEndEdit);
            _dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
            _wildcardToggle.onValueChanged.AddListener(OnWildcardToggleChanged);
            _mediaBrowserButton.onClick.AddListener(OnMediaBrowserButtonClicked);
        }

        private void OnDisable()
        {
            _inputField.onEndEdit.RemoveListener(OnInputEndEdit);
            _dropdown.onValueChanged.RemoveListener(OnDropdownValueChanged);
            _wildcardToggle.onValueChanged.RemoveListener(OnWildcardToggleChanged);
            _mediaBrowserButton.onClick.RemoveListener(OnMediaBrowserButtonClicked);
        }

        /// <summary>
        /// Builds the field for the parameter: the options, the text rules of the data type and
        /// which controls show. The order of the checks follows CreateLibraryInformation's default
        /// value field.
        /// </summary>
        public void Initialize(ParameterData parameterData, ParameterDataType dataType)
        {
            _parameterData = parameterData;
            _dataType = dataType;
            _awaitsMediaBrowser = false;

            bool usesMediaBrowser = parameterData.fields.ContainsKey(ParameterData.MEDIA_USAGE_FIELD_NAME)
                                    && parameterData.GetUsesMediaBrowser();
            string[] options = new string[0];
            _optionKind = OptionKind.None;
            if (parameterData.UsesWildcardConfiguration())
            {
                _optionKind = OptionKind.Wildcards;
                options = parameterData.GetWildcardDropdownOptions(dataType);
            }
            else if (parameterData.UsesKeyValuePairConfiguration())
            {
                _optionKind = OptionKind.KeyValuePairs;
                options = parameterData.GetKeyValuePairDropdownOptions();
            }
            else if (dataType == ParameterDataType.BOOLEAN)
            {
                _optionKind = OptionKind.Boolean;
                options = new[] { parameterData.GetStringRepresentationOfBoolean(false), parameterData.GetStringRepresentationOfBoolean(true) };
            }
            else if (!usesMediaBrowser && parameterData.UsesEnumValues())
            {
                // Media parameters take file names from the media browser besides their enum values,
                // so they keep the text field.
                _optionKind = OptionKind.EnumValues;
                options = parameterData.GetEnumValues();
            }

            _dropdown.ClearOptions();
            _dropdown.AddOptions(options.ToList());

            InputFieldConfiguration configuration = dataType.GetInputFieldConfiguration();
            _inputField.contentType = configuration.contentType;
            if (configuration.IsCustom)
            {
                _inputField.characterValidation = configuration.charactervalidation;
                _inputField.inputValidator = configuration.customValidator;
            }

            _wildcardToggle.gameObject.SetActive(_optionKind == OptionKind.Wildcards);
            _mediaBrowserButton.gameObject.SetActive(usesMediaBrowser);
            ShowOptions(_optionKind != OptionKind.None && _optionKind != OptionKind.Wildcards);
        }

        /// <summary>
        /// Shows the value a fresh entry starts from. A wildcard parameter starts as a typed value,
        /// as a new wildcard configuration does.
        /// </summary>
        public void SetupInitialValue(string text)
        {
            if (_optionKind == OptionKind.Wildcards)
            {
                SetWildcardToggleState(true);
                SetWildcardInput(false);
            }

            SetTextWithoutNotify(text);
        }

        /// <summary>
        /// Shows the text of a stored value without raising onValueEdited; a dropdown shows the
        /// matching option and keeps its choice when none matches (e.g. an empty text).
        /// </summary>
        public void SetTextWithoutNotify(string text)
        {
            if (!_showsOptions)
            {
                _inputField.SetTextWithoutNotify(text);
                return;
            }

            int index = _dropdown.options.FindIndex(option => option.text == ToOptionText(text));
            if (index >= 0)
            {
                _dropdown.SetValueWithoutNotify(index);
            }
        }

        /// <summary>
        /// On means the typed value is used; off means a wildcard is.
        /// </summary>
        public void SetWildcardToggleState(bool isOn)
        {
            _wildcardToggle.SetIsOnWithoutNotify(isOn);
        }

        public void SetWildcardInput(bool useWildcard)
        {
            ShowOptions(useWildcard);
        }

        /// <summary>
        /// Focus goes back to the text field that opened the media browser, to take the name of the
        /// chosen file.
        /// </summary>
        public void OnMediaBrowserExited()
        {
            if (!_awaitsMediaBrowser)
            {
                return;
            }

            _awaitsMediaBrowser = false;
            _inputField.Select();
        }

        private void ShowOptions(bool show)
        {
            _showsOptions = show;
            _dropdown.gameObject.SetActive(show);
            _inputField.gameObject.SetActive(!show);
        }

        private string ToOptionText(string valueText)
        {
            switch (_optionKind)
            {
                case OptionKind.Wildcards:
                    return _parameterData.ConvertActualValueToWildcardText(_dataType, valueText);
                case OptionKind.KeyValuePairs:
                    return _parameterData.ConvertActualValueToKeyValuePairText(valueText);
                default:
                    return valueText;
            }
        }

        private string ToValueText(string optionText)
        {
            switch (_optionKind)
            {
                case OptionKind.Wildcards:
                    return _parameterData.ConvertWildCardTextToActualValue(_dataType, optionText);
                case OptionKind.KeyValuePairs:
                    return _parameterData.ConvertKeyValuePairTextToActualValue(optionText);
                default:
                    return optionText;
            }
        }

        private string GetShownValueText()
        {
            if (!_showsOptions)
            {
                return _inputField.text;
            }

            return _dropdown.options.Count == 0 ? string.Empty : ToValueText(_dropdown.options[_dropdown.value].text);
        }

        private void OnInputEndEdit(string text)
        {
            onValueEdited.Invoke(text);
        }

        private void OnDropdownValueChanged(int index)
        {
            onValueEdited.Invoke(ToValueText(_dropdown.options[index].text));
        }

        /// <summary>
        /// Switching between a typed value and a wildcard stores the new configuration and then the
        /// value now shown, so what is stored matches what is seen.
        /// </summary>
        private void OnWildcardToggleChanged(bool isOn)
        {
            SetWildcardInput(!isOn);
            WildcardConfigurationChanged?.Invoke(isOn ? ParameterInputFieldType.MANUAL : ParameterInputFieldType.DROPDOWN);

            string shownValue = GetShownValueText();
            if (!string.IsNullOrEmpty(shownValue))
            {
                onValueEdited.Invoke(shownValue);
            }
        }

        private void OnMediaBrowserButtonClicked()
        {
            _awaitsMediaBrowser = true;
            MediaBrowserButtonPressed?.Invoke();
        }
    }
}
