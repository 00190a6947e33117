using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Spreads several transforms along one axis in proportion to the setting, so later entries
    /// travel a shorter distance.
    /// </summary>
    public class ParameterExtendTransforms : ParameterComponent<FloatInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private TransformAxis _axis;
        [SerializeField] private float _minAxisValue;
        [SerializeField] private float _maxAxisValue;
        [SerializeField] private Transform[] _transforms;

        private float[] _maxAxisPositions;
        private float _minMaxDifference;
        /// <summary>
        /// Stays false until Start has built the per-transform end positions.
        /// </summary>
        private bool _Initialized => _maxAxisPositions != null;

        private void Awake()
        {
            _minMaxDifference = _maxAxisValue - _minAxisValue;
        }

        private void Start()
        {
            SetMaxAxisPositions();
        }

        /// <summary>
        /// Inspector edits during play reapply the current value, but only once the end positions
        /// exist.
        /// </summary>
        private void OnValidate()
        {
            if (Application.isPlaying && _Initialized)
                OnChangeStateRequest();
        }

        #region Overrides
        public override void OnChangeStateRequest()
        {
            float instanceValue = Instance.currentValue;
            
            ExtendTransforms(instanceValue);
        }
        #endregion

        #region Private Methods
        private void ExtendTransforms(float instanceValue)
        {
            //percentage of the current position in between the instance min and max
            float positionPercentage = Mathf.InverseLerp(Instance.minValue, Instance.maxValue, instanceValue);
            
            MoveTransformsTowardsPosition(positionPercentage);
        }

        private void MoveTransformsTowardsPosition(float percentage)
        {
            for (int i = 0; i < _transforms.Length; i++)
            {
                float newAxisPosition = Mathf.Lerp(_minAxisValue, _maxAxisPositions[i], percentage);

                Vector3 newLocalPosition = _transforms[i].localPosition;
                
                switch (_axis)
                {
                    case TransformAxis.X:
                        newLocalPosition.x = newAxisPosition;
                        break;
                    
                    case TransformAxis.Y:
                        newLocalPosition.y = newAxisPosition;
                        break;
                    
                    case TransformAxis.Z:
                        newLocalPosition.z = newAxisPosition;
                        break;
                }
                
                _transforms[i].localPosition = newLocalPosition;
            }
        }

        /// <summary>
        /// The end position for index i is min + (max - min) * (1 - i / count); with 4 transforms,
        /// min 0 and max 2, that gives 2, 1.5, 1 and 0.5.
        /// </summary>
        private void SetMaxAxisPositions()
        {
            _maxAxisPositions = new float[_transforms.Length];

            for (int i = 0; i < _maxAxisPositions.Length; i++)
            {
                float percentOffset = 1.0f - i / (float)_transforms.Length;
                float offset = _minMaxDifference * percentOffset;
                float maxPos = _minAxisValue + offset;

                _maxAxisPositions[i] = maxPos;
            }
        }
        #endregion
    }
}
