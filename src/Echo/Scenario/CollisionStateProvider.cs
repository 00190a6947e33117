using System;
using Echo.Scenario.InputProviders;
using UnityEngine;
using UnityEngine.Events;

namespace Echo.Scenario
{
    /// <summary>
    /// Base for providers that turn collision changes into UnityEvents and C# actions for scenario
    /// input.
    /// </summary>
    public abstract class CollisionStateProvider : ParameterInputProvider
    {
        [Header("Debug")] [SerializeField] private bool _logCollisions = false;

        public CollisionState CurrentState { get; private set; }

        [Header("Events")] public CollisionEvent CollisionStateChanged;
        public CollisionEnterEvent CollisionEnter;
        public CollisionExitEvent CollisionExit;

        public Action<Collider> ColliderEntered;
        public Action<Collider> ColliderExited;

        [Serializable]
        public class CollisionEvent : UnityEvent<CollisionState>
        {
        }

        [Serializable]
        public class CollisionEnterEvent : UnityEvent
        {
        }

        [Serializable]
        public class CollisionExitEvent : UnityEvent
        {
        }

        /// <summary>
        /// The enter or exit event fires before CurrentState is updated, so those listeners still
        /// read the old state. CollisionStateChanged fires last and sees the new state.
        /// </summary>
        protected void OnCollisionStateChanged(CollisionState newState)
        {
            switch (newState)
            {
                case CollisionState.None:
                    CollisionExit?.Invoke();
                    break;
                case CollisionState.Colliding:
                    CollisionEnter?.Invoke();
                    break;
            }

            CurrentState = newState;

            if (_logCollisions)
            {
                Debug.Log($"[CollisionStateProvider] Collision state changed to {newState}");
            }

            CollisionStateChanged?.Invoke(newState);
        }

        protected void OnColliderEntered(Collider other)
        {
            if (_logCollisions)
            {
                Debug.Log($"[CollisionStateProvider] Collider entered: {other.name}");
            }

            ColliderEntered?.Invoke(other);
        }

        protected void OnColliderExited(Collider other)
        {
            if (_logCollisions)
            {
                Debug.Log($"[CollisionStateProvider] Collider exited: {other.name}");
            }

            ColliderExited?.Invoke(other);
        }
    }
}
