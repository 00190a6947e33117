using System;
using Echo.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Draws a scrolling vertical trend line, with the parameter as horizontal offset and time
    /// going up the graph.
    /// </summary>
    public class ParameterTrendLine : ParameterComponent<FloatInstance>
    {
        [Header("Graphic Values")]
        [SerializeField]
        private float _graphWidth = 1;
        [SerializeField]
        private float _graphHeight = 1;
        [SerializeField]
        private int _timeSteps = 10;
        [SerializeField]
        private float _updateFrequency = 1;
        [SerializeField]
        private ScalingMethod _scalingMethod;
        [SerializeField]
        private InstanceGraphicValueSegment[] _segmentedValues;
        [SerializeField]
        private float _graphNoise;
        [SerializeField]
        private LineRenderer _lineRenderer;

        /// <summary>
        /// Set when linked to an instance, so the next state change redraws the whole line at the
        /// new value instead of scrolling toward it.
        /// </summary>
        private bool _requiresInitialization = true;

        private float _nextGraphValueUpdate;
        private float _timeSinceLastUpdate;
        private float _updateTime;

        private void Awake()
        {
            SetUpdateTime();
        }
        
        private void Start()
        {
            // Starts with a flat line at 0 so the renderer has points before any parameter value
            // comes in.
            InitializeGraph(0);
        }

        private void OnValidate()
        {
            if (!Application.isPlaying || _requiresInitialization) return;
            
            SetUpdateTime();
            OnChangeStateRequest();
            UpdateGraph();
        }

        private void Update()
        {
            if (!Instance.IsUpdateReady) return;
            
            _timeSinceLastUpdate += Time.deltaTime;
            
            if (_timeSinceLastUpdate < _updateTime) return;

            _timeSinceLastUpdate = 0;
            UpdateGraph();
        }

        public override void OnChangeStateRequest()
        {
            // Only stores the target value; the line moves toward it on the next timed
            // UpdateGraph.
            SetNextGraphValueUpdate();

            if (_requiresInitialization)
            {
                InitializeGraph(_nextGraphValueUpdate);
            }
        }

        public override void OnLinkedToInstance(ParameterController controller)
        {
            base.OnLinkedToInstance(controller);
            _requiresInitialization = true;
        }

        private void SetNextGraphValueUpdate()
        {
            _nextGraphValueUpdate = GetGraphValue();
        }

        private void SetUpdateTime()
        {
            // Seconds between scroll steps, for example a frequency of 4 gives 0.25 s.
            _updateTime = 1f / _updateFrequency;
        }

        private void InitializeGraph(float graphValue)
        {
            _nextGraphValueUpdate = graphValue;
            // Needs _timeSteps + 1 points so both ends are included, for example 10 steps give 11
            // points from y = 0 to y = _graphHeight.
            var positions = new Vector3[_timeSteps + 1];
            
            for (var i = 0; i < positions.Length; i++)
            {
                var y = _graphHeight / _timeSteps * i;
                var x = RandomizeUsingNoise(_nextGraphValueUpdate);
                var position = new Vector3(x, y, 0);
                positions[i] = position;
            }

            _lineRenderer.positionCount = positions.Length;
            _lineRenderer.SetPositions(positions);

            _requiresInitialization = false;
        }

        private void UpdateGraph()
        {
            var newPositions = new Vector3[_timeSteps + 1];
            
            // Every point is moved one slot toward index 0 and down by one step, so the oldest
            // point is dropped and the top slot is freed.
            for (var i = 1; i < _lineRenderer.positionCount; i++)
            {
                var position = _lineRenderer.GetPosition(i);
                var y = position.y - (_graphHeight / _timeSteps);
                newPositions[i-1] = new Vector3(position.x, y, 0);
            }
            
            var newX = RandomizeUsingNoise(_nextGraphValueUpdate);
            // The new point always goes at the top, y = _graphHeight.
            var newY = _graphHeight / _timeSteps * (newPositions.Length - 1);
            var newPosition = new Vector3(newX, newY, 0);
            newPositions[^1] = newPosition;

            _lineRenderer.SetPositions(newPositions);
        }

        private float RandomizeUsingNoise(float graphValue)
        {
            // Enforce noise on both the left and right of the value.
            var noise = _graphNoise / 1000;
            return UnityEngine.Random.Range(
                graphValue - noise,
                graphValue + noise
            );
        }

        private float GetGraphValue()
        {
            if (_scalingMethod == ScalingMethod.SEGMENTED)
            {
                return ParameterUtility.ScaleFloatSegmented(Instance.currentValue, _segmentedValues);
            }
            
            // Other scaling methods map the parameter onto 0 to _graphWidth.
            return ParameterUtility.ScaleFloat(Instance, _scalingMethod, 0, _graphWidth);
        }
    }
}
