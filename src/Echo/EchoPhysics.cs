using UnityEngine;

namespace Echo
{
    public static class EchoPhysics
    {
        // ensure that interactable and player collision layers are set correctly
        private static int INTERACTABLE_COLLISION_LAYER = LayerMask.NameToLayer("InteractableCollision");
        /// <summary>
        /// Both layers are resolved once, on first use of this class. A missing layer name yields
        /// -1.
        /// </summary>
        private static int PLAYER_COLLISION_LAYER = LayerMask.NameToLayer("Player");
        
        /// <summary>
        /// Enable interaction of physics by using layer collision.
        /// </summary>
        /// <param name="value">True to enable physics, false otherwise.</param>
        public static void Enable(bool value)
        {
            // Passing true clears the ignore flag so interactables and players collide. This
            // layer-pair setting applies globally to every scene.
            Physics.IgnoreLayerCollision(INTERACTABLE_COLLISION_LAYER, PLAYER_COLLISION_LAYER, !value);
        }
    }
}
