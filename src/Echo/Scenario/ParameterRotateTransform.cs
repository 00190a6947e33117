using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario {

	/// <summary>
	/// Parameter that updates the <see cref="Transform.localRotation"/> euler angle of the GameObject to the x / y / z angle of <see cref="FloatInstance.currentValue"/>.
	/// </summary>
	public class ParameterRotateTransform : ParameterComponent<FloatInstance> {

		[Header("Graphic Values")]
		
		[SerializeField] private TransformAxis _axis;
		
		/// <summary>
		/// The method used to translate the <see cref="FloatInstance.currentValue"/> to an angle.
		/// </summary>
		[SerializeField] private ScalingMethod _scalingMethod;
		
		/// <summary>
		/// The Instance value that will result in an angle of 0.
		/// </summary>
		[SerializeField] private float _minAngle;
		
		/// <summary>
		/// The Instance value that will result in an angle of 360.
		/// </summary>
		[SerializeField] private float _maxAngle;
		
		/// <summary>
		/// Angles gernerated by specific values that will always be applied.
		/// </summary>
		[SerializeField] private InstanceGraphicValueSegment[] _segmentedValues;
		
		/// <summary>
		/// The transform that should be rotated. If null, the object that this parameter is placed on will be used.
		/// </summary>
		[SerializeField] private Transform _transformToRotate;

		/// <summary>
		/// Changing inspector values during play applies them immediately.
		/// </summary>
		private void OnValidate() {
			if (Application.isPlaying) {
				OnChangeStateRequest();
			}
		}

		public override void OnChangeStateRequest() {
			UpdateAngle();
		}

		/// <summary>
		/// Applies the scaling method to the Instance current value.
		/// The result is used as an angle to rotate the target transform.
		/// </summary>
		private void UpdateAngle() {
			Transform transformToUpdate = transform;
			if (_transformToRotate != null) {
				transformToUpdate = _transformToRotate;
			}

			float newAngle = GetNewAngle();
			switch (_axis) {
				case TransformAxis.X:
					// Each axis case replaces the whole local rotation, so any rotation on the
					// other axes is discarded.
					transformToUpdate.localRotation = Quaternion.AngleAxis(newAngle, Vector3.right);
					break;
						
				case TransformAxis.Y:
					transformToUpdate.localRotation = Quaternion.AngleAxis(newAngle, Vector3.up);
					break;

				case TransformAxis.Z:
					transformToUpdate.localRotation = Quaternion.AngleAxis(newAngle, Vector3.forward);
					break;
			}
		}

		/// <summary>
		/// Calculates the new target angle of the transform based on the Instance value.
		/// </summary>
		private float GetNewAngle() {
			// SEGMENTED maps fixed value ranges through _segmentedValues, while the other methods
			// scale between _minAngle and _maxAngle.
			if (_scalingMethod == ScalingMethod.SEGMENTED) {
				return ParameterUtility.ScaleFloatSegmented(Instance.currentValue, _segmentedValues);
			}
			
			return ParameterUtility.ScaleFloat(Instance, _scalingMethod, _minAngle, _maxAngle);
		}
	}
}
