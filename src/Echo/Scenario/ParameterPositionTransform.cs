using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario {

	/// <summary>
	/// Parameter that updates the <see cref="Transform.localPosition"/> of the GameObject to the x / y / z position of <see cref="Vector3Instance.currentValue"/>.
	/// </summary>
	public class ParameterPositionTransform : ParameterComponent<Vector3Instance> {

		[Header("Graphic Values")]
		
		/// <summary>
		/// The transform that should be moved. If null, the object that this parameter is placed on will be used.
		/// </summary>
		[SerializeField] private Transform _targetTransform;
		/// <summary>
		/// LOCAL sets localPosition, relative to the parent, while WORLD sets the absolute
		/// position.
		/// </summary>
		[SerializeField] private TransformSpace _moveSpace;

		public Transform TargetTransform => _targetTransform;

		public TransformSpace PositionSpace => _moveSpace;

		public override void OnChangeStateRequest() {
			PositionTransform();
		}

		/// <summary>
		/// Updates the position of the target transform.
		/// </summary>
		private void PositionTransform() {
			// The component's own transform is used unless a target is assigned.
			Transform transformToPosition = transform;
			Vector3 newPosition = Instance.currentValue;
			if (_targetTransform != null) {
				transformToPosition = _targetTransform;
			}

			switch(_moveSpace) {
				case TransformSpace.LOCAL:
					transformToPosition.localPosition = newPosition;
					break;
				case TransformSpace.WORLD:
					transformToPosition.position = newPosition;
					break;
			}
		}
	}
}
