using System.Linq;
using UnityEngine;

namespace Echo.Scenario.InputProviders
{
    /// <summary>
    /// Reports Colliding while any child provider collides and None only once all of them are
    /// clear.
    /// </summary>
    public class CollisionStateProviderComposite : CollisionStateProvider
    {
        [Header("Providers")]
        
        [SerializeField]
        private CollisionStateProvider[] _stateProviders;

        private void OnEnable()
        {
            foreach (var provider in _stateProviders)
            {
                provider.CollisionStateChanged.AddListener(OnProviderCollisionStateChanged);
            }
        }

        private void OnDisable()
        {
            foreach (var provider in _stateProviders)
            {
                provider.CollisionStateChanged.RemoveListener(OnProviderCollisionStateChanged);
            }
        }

        private void OnProviderCollisionStateChanged(CollisionState newState)
        {
            switch (newState)
            {
                case CollisionState.None:

                    // Children are re-checked because one child clearing does not mean the others
                    // have.
                    if (_stateProviders.All(sp => sp.CurrentState == CollisionState.None))
                    {
                        OnCollisionStateChanged(CollisionState.None);
                    }

                    break;
                
                case CollisionState.Colliding:

                    // Avoids repeating Colliding when a second child starts colliding.
                    if (CurrentState != CollisionState.Colliding)
                    {
                        OnCollisionStateChanged(CollisionState.Colliding);
                    }
                    
                    break;
            }
        }
    }
}
