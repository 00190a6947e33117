using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Reports contact from physics collisions and triggers, optionally ignoring objects under the
    /// same root.
    /// </summary>
    public class RigidbodyCollisionStateProvider : CollisionStateProvider
    {
        [SerializeField]
        [Tooltip("Whether collisions with game objects with the same root object should be ignored.")]
        private bool _ignoreSelfCollisions = true;
        
        private Transform _root;

        private void Awake()
        {
            // The root is cached once; reparenting later changes which objects count as self.
            _root = transform.root;
        }

        private void OnDisable()
        {
            // Disabled objects get no exit callbacks, so an open contact is closed here.
            if (CurrentState == CollisionState.Colliding)
            {
                OnCollisionStateChanged(CollisionState.None);
            }
        }

        private void OnCollisionEnter(Collision other)
        {
            if (_ignoreSelfCollisions && _root == other.transform.root)
            {
                return;
            }
            
            OnCollisionStateChanged(CollisionState.Colliding);
            OnColliderEntered(other.collider);
        }
        
        private void OnCollisionExit(Collision other)
        {
            if (_ignoreSelfCollisions && _root == other.transform.root)
            {
                return;
            }
            
            // Any single exit reports None even if other contacts remain, because contacts are not
            // counted.
            OnCollisionStateChanged(CollisionState.None);
            OnColliderExited(other.collider);
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (_ignoreSelfCollisions && _root == other.transform.root)
            {
                return;
            }
            
            OnCollisionStateChanged(CollisionState.Colliding);
            OnColliderEntered(other);
        }
        
        private void OnTriggerExit(Collider other)
        {
            if (_ignoreSelfCollisions && _root == other.transform.root)
            {
                return;
            }
            
            OnCollisionStateChanged(CollisionState.None);
            OnColliderExited(other);
        }
    }
}
