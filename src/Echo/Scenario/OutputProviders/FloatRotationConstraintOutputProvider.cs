using System;
using System.Collections;
using UnityEngine;

namespace Echo.Scenario.OutputProviders
{
    /// <summary>
    /// Snaps the object to a set rotation when the value crosses a threshold, and can optionally
    /// hold chosen world axes at a default rotation every LateUpdate.
    /// </summary>
    public class FloatRotationConstraintOutputProvider : ParameterOutputProvider<FloatInstance>
    {
        [Header("Constraint Options")]
        [SerializeField]
        [Tooltip("Use this to ensure the rotation is maintained when parameters influence parent rotation.")]
        private ConstraintAxis _maintainAxis = ConstraintAxis.None;
        
        [Header("Threshold Options")]
        [SerializeField] private ThreshHold[] _threshHolds;
        [SerializeField] private float _resetTime = 1f;
        
        private Quaternion _initializationRotation;
        private Quaternion _defaultRotation;
        private Coroutine _resetFromThreshHoldReachedCoroutine;
        private bool _resettingFromThreshHoldReached;
        private float _lastValue;
        
        protected override void OnInitialize(FloatInstance instance)
        {
            base.OnInitialize(instance);

            _initializationRotation = transform.rotation;
            _defaultRotation = _initializationRotation;
            _lastValue = instance.currentValue;
        }

        protected override void OnOverrideCallback(ParameterComponent<FloatInstance> newComponent)
        {
            base.OnOverrideCallback(newComponent);
            _defaultRotation = transform.rotation;
        }

        protected override void OnInstanceValueChanged(FloatInstance instance, ChangeType type)
        {
            // User changes only move the baseline, so a threshold is crossed only by non-user
            // changes that start from the latest user value.
            if (type == ChangeType.USER_VALUE)
            {
                _lastValue = instance.currentValue;
                return;
            }
            
            if (!TryGetReachedThreshHold(instance.currentValue, out var reachedRotation))
                return;
            
            // The check uses local angles against a target that ResetFromThreshHoldReached treats
            // as parent-relative, and exact Vector3 equality applies.
            if (transform.localEulerAngles == reachedRotation)
                return;

            // Only one slerp runs at a time; a new crossing restarts from the current rotation.
            if (_resettingFromThreshHoldReached)
                StopCoroutine(_resetFromThreshHoldReachedCoroutine);
            _resettingFromThreshHoldReached = true;
            _resetFromThreshHoldReachedCoroutine = StartCoroutine(ResetFromThreshHoldReached(reachedRotation));

            // The baseline is updated only when a rotation starts, so a crossing skipped by the
            // check above is tested again on the next change.
            _lastValue = instance.currentValue;
        }

        protected override void OnScenarioEvaluated(IScenarioDataProvider provider, SimulationType type)
        {
            _defaultRotation = transform.rotation;
        }

        /// <summary>
        /// LateUpdate runs after parent and animation movement, so the held axes override them each
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            // Get out if no axis is specified, or we are resetting.
            if (_maintainAxis == ConstraintAxis.None || _resettingFromThreshHoldReached)
                return;
            
            MaintainAxisRotation();
        }

        private void MaintainAxisRotation()
        {
            // Get the global euler angles.
            var eulerAngles = _defaultRotation.eulerAngles;
            transform.rotation = GetConstrainedRotation(eulerAngles);
        }

        private Quaternion GetConstrainedRotation(Vector3 newRotation)
        {
            var globalEulerAngles = transform.eulerAngles;
            if ((_maintainAxis & ConstraintAxis.X) != 0)
            {
                globalEulerAngles.x = newRotation.x;
            }

            if ((_maintainAxis & ConstraintAxis.Y) != 0)
            {
                globalEulerAngles.y = newRotation.y;
            }

            if ((_maintainAxis & ConstraintAxis.Z) != 0)
            {
                globalEulerAngles.z = newRotation.z;
            }

            return Quaternion.Euler(globalEulerAngles);
        }
        
        private bool TryGetReachedThreshHold(float value, out Vector3 rotation)
        {
            foreach (var threshHold in _threshHolds)
            {
                // The first matching threshold in array order wins, even when one change crosses
                // several.
                if (!threshHold.Crossed(_lastValue, value, out var bound)) 
                    continue;
                
                rotation = bound == Bound.Upper ? threshHold.upperRotation : threshHold.lowerRotation;
                return true;
            }

            rotation = default;
            return false;
        }

        private IEnumerator ResetFromThreshHoldReached(Vector3 threshHoldRotation)
        {
            var current = transform;
            var start = current.localRotation;
            // The target is the threshold rotation minus the parent's local Euler angles. A root
            // transform has no parent, so nothing is subtracted.
            var target = Quaternion.Euler(threshHoldRotation - (current.parent != null ? current.parent.localEulerAngles : Vector3.zero));

            float time = 0f;
            while (time < _resetTime)
            {
                time += Time.deltaTime;
                var t = Mathf.Clamp01(time / _resetTime);
                current.localRotation = Quaternion.Slerp(start, target, t);
                
                yield return null;
            }

            // Reset the default rotation after the interpolation to avoid jitter.
            _defaultRotation = transform.rotation;
            _resettingFromThreshHoldReached = false;
        }
        
        [Serializable]
        private struct ThreshHold
        {
            public float value;

            public Vector3 upperRotation;
            public Vector3 lowerRotation;

            /// <summary>
            /// Reaching the value counts as crossing it; starting exactly on the value never counts
            /// in either direction.
            /// </summary>
            public bool Crossed(float previous, float current, out Bound bound)
            {
                if (previous < value && current >= value)
                {
                    bound = Bound.Upper;
                    return true;
                }

                if (previous > value && current <= value)
                {
                    bound = Bound.Lower;
                    return true;
                }

                // When nothing is crossed, bound is only a placeholder and must not be read.
                bound = Bound.Lower;
                return false;
            }
        }

        private enum Bound
        {
            Lower,
            Upper
        }

        [Flags]
        private enum ConstraintAxis
        {
            None = 0,
            X = 1 << 0,
            Y = 1 << 1,
            Z = 1 << 2
        }
    }
}
