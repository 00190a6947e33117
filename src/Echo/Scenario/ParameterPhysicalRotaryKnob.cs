using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using Echo.Scenario.InputProviders;

namespace Echo.Scenario {

	/// <summary>
	/// Parameter that provides behavior to <see cref="PhysicalRotaryKnobInstance"/>.
	/// The manually changed value of the wheel is updated on the parameter controller.
	/// </summary>
	public class ParameterPhysicalRotaryKnob : ParameterComponent<PhysicalRotaryKnobInstance> {

		[Header("Graphic Values")]

		[SerializeField] private RotaryKnobInputProvider _rotaryKnob;

		/// <summary>
		/// The value of the rotary knob at all instance snap values.
		/// </summary>
		private InstanceGraphicValuePair[] _snapValues;

		private void OnEnable() {
			_rotaryKnob.onUpdate.AddListener(OnRotaryKnobUpdate);
		}

		private void OnDisable() {
			_rotaryKnob.onUpdate.RemoveListener(OnRotaryKnobUpdate);
		}
		
		private void Start() {
			InitializeSnapValuePairs();
		}

		public override void OnChangeStateRequest() { }

		public override void OnLinkedToInstance(ParameterController controller) {
			base.OnLinkedToInstance(controller);
			Instance.ManuallyChanged += SetRotaryKnobStateManually;
		}

		public override void OnBeforeUnlinkFromInstance() {
			base.OnBeforeUnlinkFromInstance();
			Instance.ManuallyChanged -= SetRotaryKnobStateManually;
		}

		public override void AddFieldsToJson(JObject json) {
			base.AddFieldsToJson(json);
			json["generatesUserValues"] = true;
			
			float[] graphicSnapValues = _rotaryKnob.GetAngleSnapValues();
			// Fewer than two snap values would make the interval in GetInstanceSnapValues divide
			// by zero or yield no usable range, so the export refuses them.
			if (graphicSnapValues.Length < 2) {
				throw new System.InvalidOperationException("Rotary knob should have at least 2 snap values.");
			}

			float[] instanceSnapValues = GetInstanceSnapValues(graphicSnapValues);
			// With exactly two snap values the knob acts as a switch, so the two values are
			// exported under the keys "Uit" and "Aan" instead of as plain enum values.
			if (instanceSnapValues.Length == 2) {
				AddKeyValuePairToJson(json, "Uit", instanceSnapValues[0]);
				AddKeyValuePairToJson(json, "Aan", instanceSnapValues[1]);
				return;
			}

			for(int i = 0; i < instanceSnapValues.Length; i++) {
				AddEnumValueToJson(json, instanceSnapValues[i]);
			}
		}

		/// <summary>
		/// Changes the angle of the rotary knob from a source that is not the user.
		/// </summary>
		private void SetRotaryKnobStateManually(float newInstanceValue) {
			// The instance value is mapped to the nearest snap angle, so values between snaps
			// still put the knob on a valid position.
			float newAngle = _snapValues.GetClosestGraphicValue(newInstanceValue);
			_rotaryKnob.OverrideState(newAngle);
		}

		/// <summary>
		/// Updates the instance to the angle requested by the user.
		/// </summary>
		private void OnRotaryKnobUpdate(float newAngle) {
			// The raw angle snaps to the nearest instance value before it is sent, so only values
			// from the snap table ever reach the instance.
			float instanceValue = _snapValues.GetClosestInstanceValue(newAngle);
			int controllerActorNumber = Instance.ControllerActorNumber;
			// The value is tagged with the controller's actor number so it is recorded as a user
			// choice made by that actor.
			var newValue = FloatValue.User(instanceValue, controllerActorNumber);
			Instance.SetValue(newValue, true);
		}
		
		/// <summary>
		/// Creates all instance value - graphic value pairs that are represented by the rotation angle.
		/// </summary>
		private void InitializeSnapValuePairs() {
			float[] graphicSnapValues = _rotaryKnob.GetAngleSnapValues();
			float[] instanceSnapValues = GetInstanceSnapValues(graphicSnapValues);

			// Graphic and instance arrays always have the same length here, so index i pairs the
			// i-th angle with the i-th evenly spaced value.
			_snapValues = new InstanceGraphicValuePair[instanceSnapValues.Length];
			for (int i = 0; i < _snapValues.Length; i++) {
				_snapValues[i] = new InstanceGraphicValuePair {
					graphicValue = graphicSnapValues[i],
					instanceValue = instanceSnapValues[i]
				};
			}
		}
		
		/// <summary>
		/// Creates the instance snap values based on the total graphic snap values.
		/// </summary>
		private float[] GetInstanceSnapValues(float[] graphicSnapValues) {
			var instanceSnapValues = new float[graphicSnapValues.Length];
			float minValue = Instance.minValue;
			// Values are spread evenly from minValue to maxValue; for example min 0, max 10 and 3
			// snap angles give an interval of 5 and values 0, 5, 10.
			float interval = (Instance.maxValue - minValue) / (graphicSnapValues.Length - 1);
			float value = minValue;
			for(int i = 0; i < instanceSnapValues.Length; i++) {
				instanceSnapValues[i] = value;
				// Repeated addition can leave the last value slightly off maxValue because of
				// float rounding.
				value += interval;
			}
			return instanceSnapValues;
		}
		
		#region Context Menu

		[ContextMenu("TurnTowardsMinValue")]
		private void TurnTowardsMinValue() {
			float currentValue = Instance.currentValue;
			float previousValue = _snapValues.GetPreviousInstanceValue(currentValue);
			// An unchanged result means the knob is already at the lowest snap, so nothing is
			// sent.
			if (previousValue == currentValue) {
				return;
			}
			
			// The knob is moved first, then the update is sent as if the user had turned it, so
			// the graphic and the instance agree.
			SetRotaryKnobStateManually(previousValue);
			float newGraphicValue = _snapValues.GetClosestGraphicValue(previousValue);
			OnRotaryKnobUpdate(newGraphicValue);
		}

		[ContextMenu("TurnTowardsMaxValue")]
		private void TurnTowardsMaxValue() {
			float currentValue = Instance.currentValue;
			float nextValue = _snapValues.GetNextInstanceValue(currentValue);
			// An unchanged result means the knob is already at the highest snap.
			if (nextValue == currentValue) {
				return;
			}
			
			SetRotaryKnobStateManually(nextValue);
			float newGraphicValue = _snapValues.GetClosestGraphicValue(nextValue);
			OnRotaryKnobUpdate(newGraphicValue);
		}
		
		#endregion
	}
}
