using UnityEngine;

namespace Echo.Scenario.Constraints
{
    /// <summary>
    /// Sits beside a parameter component, which links it, passes it every accepted value and asks
    /// it after each change whether it holds. While it holds, changes are rolled back until a user
    /// change removes it.
    /// </summary>
    public abstract class ParameterConstraint : MonoBehaviour
    {
        /// <summary>
        /// The result of the last evaluation.
        /// </summary>
        public bool IsActive { get; private set; }

        public virtual void OnLinkedToComponent(ParameterComponentBase parameterComponent)
        {
            IsActive = false;
        }

        public virtual void OnBeforeUnlinkFromComponent(ParameterComponentBase parameterComponent)
        {
            IsActive = false;
        }

        public bool Evaluate(ParameterComponentBase parameterComponent)
        {
            IsActive = OnEvaluate(parameterComponent);
            return IsActive;
        }

        public abstract void OnValueUpdate(ParameterComponentBase parameterComponent);
        protected abstract bool OnEvaluate(ParameterComponentBase parameterComponent);
        public abstract void Remove(ParameterComponentBase parameterComponent);
    }
}
