using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Scenario
{
    /// <summary>
    /// Drives an image fill from the setting, applied at most _updateFrequency times per second
    /// instead of on every change.
    /// </summary>
    public class ParameterFillImage : ParameterComponent<FloatInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private Image _image;
        [SerializeField] private ScalingMethod _scalingMethod;
        [SerializeField] private InstanceGraphicValueSegment[] _segmentedValues;
        
        /// <summary>
        /// The minimum of 0.1 keeps the divide in SetUpdateTime above zero, so the longest interval
        /// is 10 seconds.
        /// </summary>
        [SerializeField, Min(0.1f), Tooltip(
             "The number of times per second the fill amount will be updated.")] 
        private float _updateFrequency = 1.0f;

        private float _nextFillAmountUpdate;
        private float _timeSinceLastUpdate;
        private float _updateTime;

        private void Awake()
        {
            SetUpdateTime();
        }

        private void Start()
        {
            // Starts empty, and the first real fill shows only after the first interval once the
            // instance is ready.
            UpdateFillAmount(0.0f);
        }

        private void OnValidate()
        {
            if (!Application.isPlaying)
                return;

            SetUpdateTime();
            OnChangeStateRequest();
            
            UpdateFillAmount(_nextFillAmountUpdate);
        }

        private void Update()
        {
            if (!Instance.IsUpdateReady)
                return;
            
            _timeSinceLastUpdate += Time.deltaTime;
            
            if (_timeSinceLastUpdate < _updateTime)
                return;
            
            _timeSinceLastUpdate = 0.0f;
            
            UpdateFillAmount(_nextFillAmountUpdate);
        }
        
        #region Overrides
        /// <summary>
        /// Only stores the target fill; Update applies it on the next tick.
        /// </summary>
        public override void OnChangeStateRequest()
        {
            SetNextFillAmountUpdate();
        }
        #endregion

        private void SetNextFillAmountUpdate()
        {
            _nextFillAmountUpdate = GetFillAmount();
        }
        
        private void UpdateFillAmount(float newValue)
        {
            _image.fillAmount = newValue;
        }
        
        private void SetUpdateTime() 
        { 
            _updateTime = 1.0f / _updateFrequency; 
        }

        private float GetFillAmount()
        {
            if (_scalingMethod == ScalingMethod.SEGMENTED)
                return ParameterUtility.ScaleFloatSegmented(Instance.currentValue, _segmentedValues);
            
            return ParameterUtility.ScaleFloat(Instance, _scalingMethod);
        }
    }
}
