using System.Linq;
using Echo.Create.UI;
using Echo.Scenario;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    /// <summary>
    /// Every test starts with the draft open in the editor and the valve selected, so the
    /// information panel's controls belong to the valve.
    /// </summary>
    public class NodeParameterTests : CreateScreens
    {
        private readonly CreateLibraryInformation _info;

        /// <summary>The user opens the draft and clicks the valve: the information panel shows its parameters.</summary>
        public NodeParameterTests()
        {
            Click(Edit().GetNode(Kit.Valve));
            _info = Library.Information;
        }

        /// <summary>
        /// Reads a private control of the information panel by its field name.
        /// </summary>
        private T Control<T>(string field) => Kit.Get<T>(_info, field);

        /// <summary>A field of the valve's parameter in the scenario being edited.</summary>
        private float Value(string parameter, string field)
        {
            // Reads from the builder's live interactable, so a value shows here as soon as the
            // control is edited.
            ParameterData data = Editor.NodeEditor.builder.GetInteractable(Kit.Valve).interactableContent.parameters.First(p => p.title == parameter);
            return ParameterUtility.GetFieldValue<float>(data, field);
        }

        /// <summary>
        /// Progress type and wildcard configuration are read from the built creation data rather
        /// than from the interactable's parameters.
        /// </summary>
        private ParameterCreationData Creation(string parameter) => Editor.NodeEditor.builder.Build().creationData.scenarioContent.interactables
            .First(i => i.interactableIdentifier == Kit.Valve).interactableContent.parameters.First(p => p.title == parameter);

        [Fact]
        public void TheUserSetsTheValuesOfTheValvesParameters()
        {
            Assert.Equal("Klep", AppTestUtility.Text(_info, "_interactableName"));
            Assert.Equal(new[] { "Open", "Druk" }, Control<TMP_Dropdown>("_parameterDropdown").options.Select(o => o.text));

            // Open: the start value typed instead of a wildcard.
            CreateDynamicInputField start = Control<CreateDynamicInputField>("_inputStartValue");
            // Turning the toggle on makes the start value typed by hand; the Creation assert below
            // expects MANUAL.
            Kit.Get<Toggle>(start, "_wildcardToggle").isOn = true;
            Type(Kit.Get<TMP_InputField>(start, "_inputField"), "0.5");
            // Druk: the end value picked from its named values; the speed follows.
            Control<TMP_Dropdown>("_parameterDropdown").value = 1;
            Kit.Get<TMP_Dropdown>(Control<CreateDynamicInputField>("_inputEndValue"), "_dropdown").value = 2;
            // With Druk starting at 1 and Hoog at 8, a speed of 0.7 gives 7 / 0.7 = 10 as the
            // duration shown at the end.
            Assert.Equal("0.7", Control<TMP_InputField>("_inputDurationOrSpeedValue").text);
            Type(Control<TMP_InputField>("_inputDelayValue"), "3");
            // Index 0 is duration based; the Creation assert below expects DURATION_BASED.
            Control<TMP_Dropdown>("_dropdownProgressType").value = 0;

            Assert.Equal(0.5f, Value("Open", "startValue"));
            Assert.Equal((int)ParameterInputFieldType.MANUAL, Creation("Open").wildcardConfiguration.startValue);
            Assert.Equal(new[] { 8f, 0.7f, 3f }, new[] { "endValue", "speed", "delay" }.Select(field => Value("Druk", field)));
            Assert.Equal((int)ParameterProgressType.DURATION_BASED, Creation("Druk").progressType);
            Assert.Equal("10", Control<TMP_InputField>("_inputDurationOrSpeedValue").text);
        }

        /// <summary>
        /// Over Druk's range of 3: a duration of 6 gives a speed of 3 / 6 = 0.5, and a speed of 1.5
        /// gives a duration of 3 / 1.5 = 2.
        /// </summary>
        [Theory]
        [InlineData(0, "6", 6f, 0.5f)]
        [InlineData(1, "1.5", 2f, 1.5f)]
        public void TheTypedDurationOrSpeedGivesTheOther(int progressType, string typed, float duration, float speed)
        {
            Control<TMP_Dropdown>("_parameterDropdown").value = 1;
            Control<TMP_Dropdown>("_dropdownProgressType").value = progressType;

            // Druk goes from 1 to 4.
            Type(Control<TMP_InputField>("_inputDurationOrSpeedValue"), typed);

            Assert.Equal(duration, Value("Druk", "duration"));
            Assert.Equal(speed, Value("Druk", "speed"));
        }
    }
}
