using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Sets one axis of a transform, in local or world space, from the scaled setting value and
    /// keeps the other two axes.
    /// </summary>
    public class ParameterMoveTransform : ParameterComponent<FloatInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private TransformAxis _axis;
        [SerializeField] private TransformSpace _moveSpace;
        [SerializeField] private ScalingMethod _scalingMethod;
        [SerializeField] private float _minAxisValue;
        [SerializeField] private float _maxAxisValue;
        [SerializeField] private InstanceGraphicValueSegment[] _segmentedValues;
        [SerializeField] private Transform _targetTransform;

        public Transform TargetTransform => _targetTransform;

        public TransformAxis Axis => _axis;

        public TransformSpace MoveSpace => _moveSpace;

        private void OnValidate()
        {
            if (Application.isPlaying)
                MoveTransform();
        }

        #region Overrides
        public override void OnChangeStateRequest()
        {
            MoveTransform();
        }
        #endregion

        private void MoveTransform()
        {
            // Moves this component's own transform when no target is assigned.
            Transform transformToMove = transform;

            if (_targetTransform != null)
                transformToMove = _targetTransform;

            float axisUpdate = GetAxisUpdate();

            switch (_moveSpace)
            {
                case TransformSpace.LOCAL:
                    transformToMove.localPosition = GetMovedPosition(transformToMove.localPosition, axisUpdate);
                    break;

                case TransformSpace.WORLD:
                    transformToMove.position = GetMovedPosition(transformToMove.position, axisUpdate);
                    break;
            }
        }
        
        private float GetAxisUpdate()
        {
            // Segmented scaling takes its mapping from the segments and ignores the min and max
            // axis values.
            if (_scalingMethod == ScalingMethod.SEGMENTED)
                return ParameterUtility.ScaleFloatSegmented(Instance.currentValue, _segmentedValues);
            
            return ParameterUtility.ScaleFloat(Instance, _scalingMethod, _minAxisValue, _maxAxisValue);
        }

        private Vector3 GetMovedPosition(Vector3 original, float axisUpdate)
        {
            switch (_axis)
            {
                case TransformAxis.X:
                    original.x = axisUpdate;
                    return original;
                
                case TransformAxis.Y:
                    original.y = axisUpdate;
                    return original;
                
                case TransformAxis.Z:
                    original.z = axisUpdate;
                    return original;
                
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
