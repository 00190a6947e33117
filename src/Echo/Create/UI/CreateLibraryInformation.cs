using System.Collections.Generic;
using Echo.Scenario;
using Echo.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
	/// <summary>
	/// Side panel that shows and edits the parameters of the selected node. Every edit is written
	/// straight to the scenario builder under the current interactable and parameter title. The
	/// fields below hold the library defaults and are only used for lookups.
	/// </summary>
	public class CreateLibraryInformation : MonoBehaviour
	{
		#region Inspector Fields

		[Header("Header Components")]
		[SerializeField] private TMP_Text _interactableName = null;
		[SerializeField] private Image    _interactableImage = null;

		[Header("Value Components")]
		[SerializeField] private TMP_InputField      _inputDefaultValue        = null;
		[SerializeField] private CreateDynamicInputField _inputStartValue             = null;
		[SerializeField] private CreateDynamicInputField _inputEndValue               = null;
		[SerializeField] private TMP_InputField      _inputDurationOrSpeedValue = null;
		[SerializeField] private TMP_InputField      _inputDelayValue          = null;

		[Header("Body")] [SerializeField] private GameObject _body = null;

		[Header("Toggles")] [SerializeField] private Toggle _relationEditorToggle = null;

		[Header("Option Components")]
		[SerializeField] private TMP_Dropdown _parameterDropdown = null;
		[SerializeField] private TMP_Dropdown _dropdownProgressType = null;

		[Header("Manager References")] [SerializeField] private ScenarioEditorUIManager _manager = default;

		#endregion

		private const string NO_PARAMETERS_DROPDOWN_TEXT = "Geen Parameters";

		private InteractableData _defaultInteractableData = default;
		private ParameterData _defaultParameterData = default;

		#region Unity Event Methods

		/// <summary>
		/// Listeners are added here and removed in OnDisable. Toggling the panel on and off
		/// therefore never stacks duplicate handlers.
		/// </summary>
		private void OnEnable()
		{
			_parameterDropdown.onValueChanged.AddListener(OnParameterChange);
			_dropdownProgressType.onValueChanged.AddListener(OnProgressTypeChange);

			_inputStartValue.WildcardConfigurationChanged += OnStartValueWildcardConfigurationChanged;
			_inputStartValue.MediaBrowserButtonPressed    += MediaButtonPressed;

			_inputEndValue.WildcardConfigurationChanged += OnEndValueWildcardConfigurationChanged;
			_inputEndValue.MediaBrowserButtonPressed    += MediaButtonPressed;
		}

		private void OnDisable()
		{
			_parameterDropdown.onValueChanged.RemoveListener(OnParameterChange);
			_dropdownProgressType.onValueChanged.RemoveListener(OnProgressTypeChange);

			_inputStartValue.WildcardConfigurationChanged -= OnStartValueWildcardConfigurationChanged;
			_inputStartValue.MediaBrowserButtonPressed    -= MediaButtonPressed;

			_inputEndValue.WildcardConfigurationChanged -= OnEndValueWildcardConfigurationChanged;
			_inputEndValue.MediaBrowserButtonPressed    -= MediaButtonPressed;
		}

		#endregion

		#region Initialize Methods

		/// <summary>
		/// Initializes the information panel based on the selected node.
		/// This checks if the node is an interactable node, by checking if the DataEntry is an InteractableData object,
		/// If the node is an interactable, we can take the default values and set them in the interface. If the node is not an interactable/section node,
		/// simply do not display the parameters component.
		/// </summary>
		public void Initialize()
		{
			// This assumes a node is selected. With no selected node, the next line throws.
			CreateNodeBase node = _manager.NodeEditor.SelectedNode;
			CreateDataEntry dataEntry = node.DataEntry;

			InitializeHeader(dataEntry);

			// Any node type other than these two keeps the body state from the last node shown.
			// Only the header is refreshed.
			switch (node)
			{
				case CreateInteractableNode _:
					InitializeFromInteractableNode(dataEntry);
					break;

				case CreateSpiderNode _:
					InitializeFromSpiderNode(dataEntry);
					break;
			}
		}

		private void InitializeHeader(CreateDataEntry dataEntry)
		{
			_interactableName.text = dataEntry.title;

			Sprite sprite = TextureUtility.TextureToSprite(dataEntry.thumbnail);
			_interactableImage.sprite = sprite;
		}

		/// <summary>
		/// This method will initialize the parameter components in the information panel based on the selected node.
		/// </summary>
		private void InitializeFromInteractableNode(CreateDataEntry dataEntry)
		{
			_body.SetActive(true);

			// Get the data class...
			_defaultInteractableData = EchoCreate.interactables.GetInteractableByIdentifier(dataEntry.Identifier);

			// Fill the dropdown with the default parameter titles...
			FillParameterDropdown();

			// Now set the parameter data.
			List<ParameterData> parameters = _defaultInteractableData.interactableContent.parameters;
			// An interactable with no parameters has nothing to edit, so the body is hidden and
			// no parameter is kept from an earlier node.
			if (parameters.Count != 0)
			{
				SetParameterData(parameters[0]);
			}
			else
			{
				_defaultParameterData = default;
				_body.SetActive(false);
			}
		}

		private void InitializeFromSpiderNode(CreateDataEntry dataEntry)
		{
			_body.SetActive(false);
		}

		private void FillParameterDropdown()
		{
			// The options are rebuilt every time. The dropdown index must stay equal to the index
			// in the parameters list, because OnParameterChange relies on that.
			_parameterDropdown.options.Clear();
			List<ParameterData> parameters = _defaultInteractableData.interactableContent.parameters;

			// Quick sancheck...
			bool canBeEdited = parameters.Count != 0;
			_parameterDropdown.interactable = canBeEdited;

			if (canBeEdited)
			{
				foreach (ParameterData data in parameters)
				{
					_parameterDropdown.options.Add(new TMP_Dropdown.OptionData(data.title));
				}
			}
			else
			{
				_parameterDropdown.options.Add(new TMP_Dropdown.OptionData(NO_PARAMETERS_DROPDOWN_TEXT));
			}

			// SetValueWithoutNotify keeps OnParameterChange from firing while the list is rebuilt.
			// Initialize applies the first parameter itself.
			_parameterDropdown.SetValueWithoutNotify(0);
			_parameterDropdown.RefreshShownValue();
		}

		#endregion

		/// <summary>
		/// Handles the parameter change at the provided dropdown index.
		/// </summary>
		/// <param name="index">The index of the default data set.</param>
		private void OnParameterChange(int index)
		{
			// The index maps one-to-one onto the parameters list. With no parameters the dropdown
			// is not interactable, so an index into an empty list is never requested.
			ParameterData defaultData = _defaultInteractableData.interactableContent.parameters[index];
			SetParameterData(defaultData);
		}

		/// <summary>
		/// Sets the data type of the provided parameter data set.  The information panel will update to show the values of this new parameter.
		/// If the parameter already exists in the scenario data, the interface will be filled with the scenario data. Otherwise, the interface will
		/// simply show the default data.
		/// </summary>
		/// <param name="defaultParameterData">The default parameter data that is currently being edited.</param>
		private void SetParameterData(ParameterData defaultParameterData)
		{
			// This must be stored before anything else. Every later callback reads its title and
			// type to find the scenario entry.
			_defaultParameterData = defaultParameterData;

			ParameterDataType dataType = ParameterUtility.GetParameterDataType(defaultParameterData);

			// Now update the components...
			InitializeInputFields(defaultParameterData, dataType);

			// The fields are first filled with defaults and then blanked. They are overwritten
			// only when the scenario already holds data for this title, so a parameter that has
			// never been edited shows empty fields.
			if (ParameterUtility.GetDataFromInteractableData(_manager.NodeEditor.builder.GetInteractable(_defaultInteractableData.interactableIdentifier), defaultParameterData.title, out ParameterData scenarioData))
			{
				InitializeScenarioParameterData(scenarioData, dataType);
			}
		}

		#region Parameter Data Initialization Methods

		private void InitializeInputFields(ParameterData defaultData, ParameterDataType dataType)
		{
			// Unlike the start, end, speed and delay fields, the default value field is never
			// cleared below.
			InitializeDefaultValueInput(defaultData, dataType);

			// We need to initialize the panels relating to the value fields.
			_inputStartValue.Initialize(defaultData, dataType);
			_inputEndValue.Initialize(defaultData, dataType);

			// If the type is not a float or decimal, we simply refer to this as the start value.
			string startValue = CreateInputUtility.GetTextForFieldValue(defaultData, "defaultValue", dataType);
			// This initial value goes to the start field, but SetScenarioParameterInputFieldsDirty
			// then empties its text at the end of this method.
			_inputStartValue.SetupInitialValue(startValue);

			// Since the data type of the progress field is always the data type minus the wildcard, we can always just use that field...
			SetDurationOrSpeedInputConfiguration(defaultData, dataType);

			// This must run last so that values from an earlier parameter do not remain in the
			// fields. InitializeScenarioParameterData refills them afterwards when scenario data
			// exists.
			SetScenarioParameterInputFieldsDirty();
		}

		/// <summary>
		/// Initializes the default values for the default input field.
		/// </summary>
		private void InitializeDefaultValueInput(ParameterData defaultData, ParameterDataType dataType)
		{
			string defaultValue = CreateInputUtility.GetTextForFieldValue(defaultData, "defaultValue", dataType);
			if (ParameterUtility.UsesWildcardConfiguration(defaultData))
			{
				string text = CreateInputUtility.ConvertActualValueToWildcardText(defaultData, dataType, defaultValue);

				_inputDefaultValue.contentType = TMP_InputField.ContentType.Standard;
				_inputDefaultValue.text        = text;
			}
			else if (ParameterUtility.UsesKeyValuePairConfiguration(defaultData))
			{
				string text = CreateInputUtility.ConvertActualValueToKeyValuePairText(defaultData, defaultValue);

				_inputDefaultValue.contentType = TMP_InputField.ContentType.Standard;
				_inputDefaultValue.text        = text;
			}
			else
			{
				InputFieldConfiguration configuration = CreateInputUtility.GetInputFieldConfiguration(dataType);

				// Set the custom values if the input is custom...
				_inputDefaultValue.contentType = configuration.contentType;
				// Validators are only replaced for custom configurations. A non-custom type keeps
				// whatever validator an earlier parameter left on the field.
				if (configuration.IsCustom)
				{
					_inputDefaultValue.characterValidation = configuration.charactervalidation;
					_inputDefaultValue.inputValidator      = configuration.customValidator;
				}

				// Set the text...
				_inputDefaultValue.text = defaultValue;
			}
		}

		/// <summary>
		/// Initializes the fields in the information panel based on what is set in the scenario editor.
		/// </summary>
		/// <param name="scenarioData">The parameter data as it is defined in the current scenario.</param>
		/// <param name="dataType">They type of data for this parameter.</param>
		private void InitializeScenarioParameterData(ParameterData scenarioData, ParameterDataType dataType)
		{
			CreateScenarioBuilder builder = _manager.NodeEditor.builder;
			string interactableIdentifier = _defaultInteractableData.interactableIdentifier;
			
			if (ParameterUtility.UsesWildcardConfiguration(_defaultParameterData))
			{
				ParameterWildcardConfiguration wildcardConfiguration =
					builder.GetParameterWildcardConfiguration(interactableIdentifier, scenarioData.title);

				// A stored value of 1 is read as wildcard mode. The toggle is given the inverse of
				// that.
				bool isStartValueWildcard = wildcardConfiguration.startValue == 1;
				_inputStartValue.SetWildcardToggleState(!isStartValueWildcard);
				_inputStartValue.SetWildcardInput(isStartValueWildcard);
					
				bool isEndValueWildcard = wildcardConfiguration.endValue == 1;
				_inputEndValue.SetWildcardToggleState(!isEndValueWildcard);
				_inputEndValue.SetWildcardInput(isEndValueWildcard);
			}

			// Get the start and end values to set the fields...
			_inputStartValue.SetTextWithoutNotify(CreateInputUtility.GetTextForFieldValue(scenarioData, "startValue", dataType));
			_inputEndValue.SetTextWithoutNotify(CreateInputUtility.GetTextForFieldValue(scenarioData, "endValue", dataType));

			// Finally, determine which progress type is used to set the values within that field to the speed.
			ParameterProgressType progressType = builder.GetParameterProgressType(interactableIdentifier, scenarioData.title);
			// The dropdown must be set before SetDurationOrSpeedWithoutNotify runs, because that
			// method picks the duration or speed field from the dropdown value.
			_dropdownProgressType.SetValueWithoutNotify((int) progressType);

			SetDurationOrSpeedWithoutNotify(scenarioData);

			// Finally set the delay to the field...
			_inputDelayValue.SetTextWithoutNotify(ParameterUtility.GetFieldValue<float>(scenarioData, "delay").ToString());
		}

		private void SetScenarioParameterInputFieldsDirty()
		{
			_inputStartValue.SetTextWithoutNotify(string.Empty);
			_inputEndValue.SetTextWithoutNotify(string.Empty);

			SetDurationOrSpeedInputWithoutNotify(string.Empty);
			_inputDelayValue.SetTextWithoutNotify(string.Empty);
		}

		private void SetDurationOrSpeed(ParameterData data)
		{
			// Only the two known progress types write a value. Any other enum value leaves the
			// field untouched.
			switch ((ParameterProgressType) _dropdownProgressType.value)
			{
				case ParameterProgressType.DURATION_BASED:
					_inputDurationOrSpeedValue.text = ParameterUtility.GetFieldValue<float>(data, "duration").ToString();
					break;

				case ParameterProgressType.SPEED_BASED:
					_inputDurationOrSpeedValue.text = ParameterUtility.GetFieldValue<float>(data, "speed").ToString();
					break;
			}
		}

		private void SetDurationOrSpeedWithoutNotify(ParameterData data)
		{
			switch ((ParameterProgressType) _dropdownProgressType.value)
			{
				case ParameterProgressType.DURATION_BASED:
					_inputDurationOrSpeedValue.SetTextWithoutNotify(ParameterUtility.GetFieldValue<float>(data, "duration").ToString());
					break;

				case ParameterProgressType.SPEED_BASED:
					_inputDurationOrSpeedValue.SetTextWithoutNotify(ParameterUtility.GetFieldValue<float>(data, "speed").ToString());
					break;
			}
		}

		private void SetDurationOrSpeedInputConfiguration(ParameterData defaultData, ParameterDataType dataType)
		{
			_inputDurationOrSpeedValue.contentType = TMP_InputField.ContentType.DecimalNumber;

			bool interactable = CreateInputUtility.GetInteractabilityForDurationOrSpeedInput(defaultData, dataType);
			_inputDurationOrSpeedValue.interactable = interactable;
			_dropdownProgressType.interactable      = interactable;
			
			// The placeholder text is Dutch and is not localized.
			_inputDurationOrSpeedValue.placeholder.GetComponent<TMP_Text>().text = interactable
				? "Voer verloop in..."
				: "Verloop niet beschikbaar...";
		}

		private void SetDurationOrSpeedInputWithoutNotify(string text)
		{
			// Both branches do the same thing. A progress type outside these two leaves the field
			// unchanged.
			switch ((ParameterProgressType) _dropdownProgressType.value)
			{
				case ParameterProgressType.DURATION_BASED:
					_inputDurationOrSpeedValue.SetTextWithoutNotify(text);
					break;

				case ParameterProgressType.SPEED_BASED:
					_inputDurationOrSpeedValue.SetTextWithoutNotify(text);
					break;
			}
		}

		#endregion

		#region Call-Backs

		#region Parameter Value Call-Backs

		/// <summary>
		/// Updates the start value for this parameter to the text specified.
		/// </summary>
		public void UpdateStartValue(string text)
		{
			CreateScenarioBuilder builder = _manager.NodeEditor.builder;
			ParameterDataType dataType = ParameterUtility.GetParameterDataType(_defaultParameterData);
			switch (dataType)
			{
				case ParameterDataType.FLOAT:
					// Wildcard float parameters are stored as float. Plain float parameters are
					// stored as decimal.
					if (ParameterUtility.UsesWildcardConfiguration(_defaultParameterData))
					{
						float floatValue = ParameterUtility.ParseFloatText(text);
						builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "startValue", floatValue);
					}
					else // use decimal.
					{
						decimal value = ParameterUtility.ParseDecimalText(text);
						builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "startValue", value);
					}

					break;

				case ParameterDataType.INT:
					// Use int...
					int intValue = ParameterUtility.ParseIntText(text);
					builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "startValue", intValue);
					break;

				case ParameterDataType.BOOLEAN:
					bool boolValue = ParameterUtility.GetBooleanRepresentationOfString(_defaultParameterData, text);
					builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "startValue", boolValue);
					break;

				case ParameterDataType.STRING:
					// No additional parsing. Plain string.
					builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "startValue", text);
					break;
			}

			// Changing the start value changes the distance between start and end. The value that
			// is not shown, speed or duration, is derived again from the one that is.
			RefreshDurationAndSpeedValue();
		}

		/// <summary>
		/// Updates the end value for this parameter to the text that is specified.
		/// </summary>
		public void UpdateEndValue(string text)
		{
			CreateScenarioBuilder builder = _manager.NodeEditor.builder;
			ParameterDataType dataType = ParameterUtility.GetParameterDataType(_defaultParameterData);
			switch (dataType)
			{
				case ParameterDataType.FLOAT:
					if (ParameterUtility.UsesWildcardConfiguration(_defaultParameterData))
					{
						float floatValue = ParameterUtility.ParseFloatText(text);
						builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "endValue", floatValue);
					}
					else // use decimal.
					{
						decimal value = ParameterUtility.ParseDecimalText(text);
						builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "endValue", value);
					}

					break;

				case ParameterDataType.INT:
					// Use int...
					int intValue = ParameterUtility.ParseIntText(text);
					builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "endValue", intValue);
					break;

				case ParameterDataType.BOOLEAN:
					bool boolValue = ParameterUtility.GetBooleanRepresentationOfString(_defaultParameterData, text);
					builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "endValue", boolValue);
					break;

				case ParameterDataType.STRING:
					// No additional parsing. Plain string.
					builder.UpdateStartOrEndValue(_defaultInteractableData, _defaultParameterData.title, "endValue", text);
					break;
			}

			// This has the same reason as in UpdateStartValue: the end value changes the distance.
			RefreshDurationAndSpeedValue();
		}

		public void UpdateDurationOrSpeed(string text)
		{
			// We know that the text is a decimal-compatible value. So if this parse does not succeed, we just return...
			bool parseSucceeded = float.TryParse(text, out float progressTypeValue);
			if (!parseSucceeded)
			{
				return;
			}

			InteractableData data = _manager.NodeEditor.builder.GetInteractable(_defaultInteractableData.interactableIdentifier);
			bool dataRetrieved = ParameterUtility.GetDataFromInteractableData(data, _defaultParameterData.title, out ParameterData parameterData);
			// No scenario entry exists yet for this parameter, so there is nothing to derive from.
			if (!dataRetrieved)
			{
				return;
			}

			ParameterDataType dataType = ParameterUtility.GetParameterDataType(_defaultParameterData);
			ParameterProgressType progressType = (ParameterProgressType) _dropdownProgressType.value;

			string startValueText = CreateInputUtility.GetTextForFieldValue(parameterData, "startValue", dataType);
			string endValueText = CreateInputUtility.GetTextForFieldValue(parameterData, "endValue", dataType);

			// progressLength is the distance from start to end. For example, a start of 0 and an
			// end of 10 give 10.
			float progressLength = CreateInputUtility.GetDifferenceBetweenStartAndEndValueText(parameterData, startValueText, endValueText, dataType);

			switch (progressType)
			{
				case ParameterProgressType.DURATION_BASED:
					UpdateDurationValue(text);

					// Both branches divide by the entered value. A duration of 2 over a distance
					// of 10 stores a speed of 5, and a speed of 5 stores a duration of 2. A zero
					// input stores 0 instead of dividing by zero.
					float speed = progressTypeValue == 0f ? 0f : progressLength / progressTypeValue;
					UpdateSpeedValue((decimal) speed);
					break;

				case ParameterProgressType.SPEED_BASED:
					UpdateSpeedValue(text);

					float duration = progressTypeValue == 0f ? 0f : progressLength / progressTypeValue;
					UpdateDurationValue((decimal) duration);
					break;
			}
		}

		private void RefreshDurationAndSpeedValue()
		{
			ParameterDataType dataType = ParameterUtility.GetParameterDataType(_defaultParameterData);
			// Wildcard parameters have no numeric distance, so nothing is derived for them.
			if (ParameterUtility.UsesWildcardConfiguration(_defaultParameterData))
			{
				return;
			}

			InteractableData data = _manager.NodeEditor.builder.GetInteractable(_defaultInteractableData.interactableIdentifier);
			bool dataRetrieved = ParameterUtility.GetDataFromInteractableData(data, _defaultParameterData.title, out ParameterData parameterData);
			if (!dataRetrieved)
			{
				return;
			}

			ParameterProgressType progressType = (ParameterProgressType) _dropdownProgressType.value;

			string startValueText = CreateInputUtility.GetTextForFieldValue(parameterData, "startValue", dataType);
			string endValueText = CreateInputUtility.GetTextForFieldValue(parameterData, "endValue", dataType);

			float progressLength = CreateInputUtility.GetDifferenceBetweenStartAndEndValueText(parameterData, startValueText, endValueText, dataType);
			switch (progressType)
			{
				// The stored speed is the fixed quantity here. With a distance of 10 and a speed
				// of 5, the duration becomes 2, and it is both shown and stored.
				case ParameterProgressType.DURATION_BASED:
					// The duration based method means we show the duration value by default. We need to perform the calculation again...
					float storedSpeed = ParameterUtility.GetFieldValue<float>(parameterData, "speed");
					float duration = storedSpeed == 0f ? 0f : progressLength / storedSpeed;

					_inputDurationOrSpeedValue.SetTextWithoutNotify(duration.ToString());
					UpdateDurationValue((decimal) duration);
					break;

				// The stored duration is the fixed quantity. With a distance of 10 and a duration
				// of 2, the speed becomes 5. A zero divisor gives 0.
				case ParameterProgressType.SPEED_BASED:
					// The speed based method means that we calculate the speed value and display that instead...
					float storedDuration = ParameterUtility.GetFieldValue<float>(parameterData, "duration");
					float speed = storedDuration == 0f ? 0f : progressLength / storedDuration;

					_inputDurationOrSpeedValue.SetTextWithoutNotify(speed.ToString());
					UpdateSpeedValue((decimal) speed);
					break;
			}
		}

		private void UpdateDurationValue(string text)
		{
			decimal value = ParameterUtility.ParseDecimalText(text);
			UpdateDurationValue(value);
		}

		private void UpdateDurationValue(decimal value)
		{
			_manager.NodeEditor.builder.UpdateDuration(_defaultInteractableData, _defaultParameterData.title, value);
		}

		private void UpdateSpeedValue(string text)
		{
			decimal value = ParameterUtility.ParseDecimalText(text);
			UpdateSpeedValue(value);
		}

		private void UpdateSpeedValue(decimal value)
		{
			_manager.NodeEditor.builder.UpdateSpeed(_defaultInteractableData, _defaultParameterData.title, value);
		}

		#endregion

		public void UpdateDelayValue(string text)
		{
			CreateScenarioBuilder builder = _manager.NodeEditor.builder;
			decimal value = ParameterUtility.ParseDecimalText(text);
			builder.UpdateDelay(_defaultInteractableData, _defaultParameterData.title, value);
		}

		/// <summary>
		/// Switching the progress type only changes which stored value is shown. Nothing is
		/// recalculated.
		/// </summary>
		private void OnProgressTypeChange(int index)
		{
			CreateScenarioBuilder builder = _manager.NodeEditor.builder;
			InteractableData data = builder.GetInteractable(_defaultInteractableData.interactableIdentifier);

			bool dataRetrieved = ParameterUtility.GetDataFromInteractableData(data, _defaultParameterData.title, out ParameterData parameterData);
			if (!dataRetrieved)
			{
				return;
			}

			ParameterProgressType progressType = (ParameterProgressType) index;
			switch (progressType)
			{
				case ParameterProgressType.DURATION_BASED:
					float duration = ParameterUtility.GetFieldValue<float>(parameterData, "duration");
					_inputDurationOrSpeedValue.SetTextWithoutNotify(duration.ToString());
					break;

				case ParameterProgressType.SPEED_BASED:
					float speed = ParameterUtility.GetFieldValue<float>(parameterData, "speed");
					_inputDurationOrSpeedValue.SetTextWithoutNotify(speed.ToString());
					break;
			}

			// The new type is saved only after the field shows the matching value. If no scenario
			// entry exists, the type is not saved at all.
			builder.UpdateProgressType(_defaultInteractableData.interactableIdentifier, _defaultParameterData.title, progressType);
		}

		#region Input Configuration Call-Backs

		private void OnStartValueWildcardConfigurationChanged(ParameterInputFieldType newInputField)
		{
			// We need to get the data and set it...
			string identifier = _defaultInteractableData.interactableIdentifier;
			string parameterTitle = _defaultParameterData.title;
			
			CreateScenarioBuilder builder = _manager.NodeEditor.builder;
			// The builder's configuration is read first and then written back in full. This keeps
			// the end value setting unchanged.
			ParameterWildcardConfiguration configuration = builder.GetParameterWildcardConfiguration(identifier, parameterTitle);

			configuration.startValue                     = (int) newInputField;
			builder.UpdateWildcardConfiguration(identifier, parameterTitle, configuration);
		}

		private void MediaButtonPressed()
		{
			_manager.MediaBrowser.Open();
		}

		private void OnEndValueWildcardConfigurationChanged(ParameterInputFieldType newInputField)
		{
			// We need to get the data and set it...
			string identifier = _defaultInteractableData.interactableIdentifier;
			string parameterTitle = _defaultParameterData.title;
			
			CreateScenarioBuilder builder = _manager.NodeEditor.builder;
			// The start value setting is kept in the same way, by reading the configuration and
			// writing it back in full.
			ParameterWildcardConfiguration configuration = builder.GetParameterWildcardConfiguration(identifier, parameterTitle);

			configuration.endValue                     = (int) newInputField;
			builder.UpdateWildcardConfiguration(identifier, parameterTitle, configuration);
		}

		#endregion

		#region External Call-Backs

		public void ResetInterface()
		{
			_relationEditorToggle.isOn = false;
		}

		public void OnMediaBrowserExited()
		{
			// The media browser is shared. Only an active panel forwards the exit to its fields.
			if (!isActiveAndEnabled)
			{
				return;
			}

			_inputStartValue.OnMediaBrowserExited();
			_inputEndValue.OnMediaBrowserExited();
		}

		#endregion

		#endregion
	}
}
