using Echo.Shared;
using UnityEngine;

namespace Echo.Scenario.Constraints
{
    /// <summary>
    /// While any provider reports an overlap, the constraint holds; when it is removed, the float
    /// parameter goes back to the oldest kept snapshot.
    /// </summary>
    public class CollisionConstraint : ParameterConstraint
    {
        [Header("Settings")]
        [SerializeField]
        [Tooltip("The amount of snapshots to keep to return to the last value. Adjust based on the speed the parameter is updated.")]
        private int _snapshotCount = 6;
        [SerializeField]
        [Tooltip("The minimal difference between snapshots to be considered different.")]
        private float _minimalSnapshotDifference = 0.05f;
        
        [Header("Providers")]
        [SerializeField]
        private CollisionStateProvider[] _stateProviders;

        /// <summary>
        /// This counts overlaps across all providers, and it only counts once the constraint is
        /// linked, so a collision that is already going on before linking is never counted.
        /// </summary>
        private int _collisionCount;
        private OverwriteArray<float> _snapshots;
        private bool _isRemoved;
        private bool _isLinked;

        private void OnEnable()
        {
            foreach (var stateProvider in _stateProviders)
            {
                stateProvider.CollisionEnter.AddListener(OnCollisionEnter);
                stateProvider.CollisionExit.AddListener(OnCollisionExit);
            }
        }

        private void OnDisable()
        {
            foreach (var stateProvider in _stateProviders)
            {
                stateProvider.CollisionEnter.RemoveListener(OnCollisionEnter);
                stateProvider.CollisionExit.RemoveListener(OnCollisionExit);
            }
        }

        public override void OnLinkedToComponent(ParameterComponentBase parameterComponent)
        {
            base.OnLinkedToComponent(parameterComponent);
            
            var parameter = parameterComponent.GetBaseInstance();

            if (parameter is FloatInstance f)
            {
                // Every slot starts with the value at link time; the condition rejects values
                // within the minimal difference of any slot already stored.
                _snapshots = new OverwriteArray<float>(_snapshotCount, f.currentValue)
                {
                    condition = ContainsMinimalSnapshotDifference
                };
            }
            else
            {
                Debug.LogWarning($"instance type {parameter.GetType()} is not supported by {GetType()}");
            }
            
            // Set even for parameters that are not supported, so collisions are counted even
            // though there are no snapshots.
            _isLinked = true;
        }

        public override void OnValueUpdate(ParameterComponentBase parameterComponent)
        {
            var parameter = parameterComponent.GetBaseInstance();

            if (parameter is FloatInstance f)
            {
                _snapshots.Update(f.currentValue);
            }
            else
            {
                Debug.LogWarning($"instance type {parameter.GetType()} is not supported by {GetType()}");
            }
        }

        protected override bool OnEvaluate(ParameterComponentBase parameterComponent)
        {
            // After Remove, the next evaluation reports false once, which stops the restored value
            // from bringing the constraint straight back.
            if (_isRemoved)
            {
                _isRemoved = false;
                
                return false;
            }
            
            return _collisionCount > 0;
        }

        public override void Remove(ParameterComponentBase parameterComponent)
        {
            var parameter = parameterComponent.GetBaseInstance();

            if (parameter is FloatInstance)
            {
                // First is taken as the oldest snapshot; with 6 snapshots and a change of 0.05,
                // that is about six distinct steps back.
                var jValue = new Newtonsoft.Json.Linq.JValue(_snapshots.First);
                parameter.LoadValue(jValue, ChangeType.LOCAL_VALUE);
            }
            else
            {
                Debug.LogWarning($"instance type {parameter.GetType()} is not supported by {GetType()}");
            }

            _isRemoved = true;
        }

        private void OnCollisionEnter()
        {
            if (!_isLinked)
            {
                return;
            }
            
            _collisionCount++;
        }
        
        private void OnCollisionExit()
        {
            if (!_isLinked)
            {
                return;
            }
            
            if (_collisionCount > 0)
            {
                _collisionCount--;
            }
        }

        private bool ContainsMinimalSnapshotDifference(float[] array, float newValue)
        {
            for (var i = 0; i < array.Length; i++)
            {
                // Example: with a difference of 0.05, a new value of 1.03 is rejected when 1.0 is
                // already stored.
                if (Mathf.Abs(array[i] - newValue) < _minimalSnapshotDifference)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
