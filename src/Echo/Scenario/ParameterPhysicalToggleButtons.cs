using Newtonsoft.Json.Linq;
using UnityEngine;
using Echo.Scenario.InputProviders;

namespace Echo.Scenario {

	/// <summary>
	/// Parameter that provides behavior to <see cref="PhysicalToggleButtonsInstance"/>.
	/// The manually changed value of the buttons is updated on the parameter controller.
	/// </summary>
	public class ParameterPhysicalToggleButtons : ParameterComponent<PhysicalToggleButtonsInstance> {
		
		[Header("Graphic Values")]
		
		[SerializeField] private ToggleButtonsInputProvider _toggleButtons;

		private void OnEnable() {
			_toggleButtons.onOnEvent.AddListener(OnButtonOn);
			_toggleButtons.onOffEvent.AddListener(OnButtonOff);
		}
		
		private void OnDisable() {
			_toggleButtons.onOnEvent.RemoveListener(OnButtonOn);
			_toggleButtons.onOffEvent.RemoveListener(OnButtonOff);
		}

		public override void OnChangeStateRequest() { }

		public override void AddFieldsToJson(JObject json) {
			base.AddFieldsToJson(json);
			json["generatesUserValues"] = true;
			
			// The exported values are exactly the names of ToggleState, so they must match the
			// "On" and "Off" strings used below.
			foreach(string enumValue in System.Enum.GetNames(typeof(ToggleState))) {
				AddEnumValueToJson(json, enumValue);
			}
		}

		public override void OnLinkedToInstance(ParameterController controller) {
			base.OnLinkedToInstance(controller);
			Instance.ManuallyChanged += SetToggleButtonsStateManually;
		}

		public override void OnBeforeUnlinkFromInstance() {
			base.OnBeforeUnlinkFromInstance();
			Instance.ManuallyChanged -= SetToggleButtonsStateManually;
		}

		/// <summary>
		/// Changes the state of the toggle buttons from a source that is not the user.
		/// </summary>
		private void SetToggleButtonsStateManually(string newValue) {
			// Nothing is overridden when the value is unchanged or the instance has no value yet.
			if (Instance.currentValue == newValue || Instance.currentValue == string.Empty) {
				return;
			}

			// Only "On" and "Off" move the buttons; any other string is ignored.
			switch (newValue) {
				case "On":
					_toggleButtons.OverrideState(ToggleState.On);
					break;
				case "Off":
					_toggleButtons.OverrideState(ToggleState.Off);
					break;
			}
		}

		/// <summary>
		/// Send an Off update to the client.
		/// </summary> 
		private void OnButtonOff() { 
			int controllerActorNumber = Instance.ControllerActorNumber;
			StringValue newValue = StringValue.User("Off", controllerActorNumber);
			Instance.SetValue(newValue, true);
		}

		/// <summary>
		/// Send an On update to the client.
		/// </summary>
		private void OnButtonOn() { 
			int controllerActorNumber = Instance.ControllerActorNumber;
			StringValue newValue = StringValue.User("On", controllerActorNumber);
			Instance.SetValue(newValue, true);
		}

		#region Context Menu
		
		[ContextMenu("SetButtonOff")]
		private void SetButtonOff() {
			// The buttons are set before the value is sent; once OnButtonOff updates the instance,
			// the equality check in SetToggleButtonsStateManually would turn the override into a
			// no-op.
			SetToggleButtonsStateManually("Off");
			OnButtonOff();
		}
		
		[ContextMenu("SetButtonOn")]
		private void SetButtonOn() {
			SetToggleButtonsStateManually("On");
			OnButtonOn();
		}
		
		#endregion
	}
}
