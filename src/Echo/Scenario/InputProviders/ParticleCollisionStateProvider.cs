using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Particle collisions arrive as discrete callbacks, so the end of contact is inferred after a
    /// quiet interval.
    /// </summary>
    public class ParticleCollisionStateProvider : CollisionStateProvider
    {
        [SerializeField]
        private float _collisionCheckInterval = 0.25f;

        private float _timeSinceLastContact;

        private bool _isColliding;
        
        private bool _isTriggered;

        private void Update()
        {
            if (!_isColliding && !_isTriggered)
            {
                return;
            }

            // Accumulated time since the last particle contact, reset by each collision or trigger
            // callback.
            _timeSinceLastContact += Time.deltaTime;

            // With the default 0.25 seconds, None is reported once more than 0.25 seconds pass
            // without contact.
            if (_timeSinceLastContact <= _collisionCheckInterval)
            {
                return;
            }
            
            OnCollisionStateChanged(CollisionState.None);
            _isColliding = false;
            _isTriggered = false;
        }

        private void OnParticleCollision(GameObject other)
        {
            // Only the first contact reports Colliding; later hits only restart the timer.
            if (!_isColliding)
            {
                OnCollisionStateChanged(CollisionState.Colliding);
                _isColliding = true;
            }

            _timeSinceLastContact = 0;
        }

        private void OnParticleTrigger()
        {
            if (!_isTriggered)
            {
                OnCollisionStateChanged(CollisionState.Colliding);
                _isTriggered = true;
            }

            _timeSinceLastContact = 0;
        }
    }
}
