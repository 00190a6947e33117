/*
 * Player contracts. A controller exposes its proxy, its transform and a menu action that can be
 * replaced. A proxy exposes head, hand, body and root transforms, its controlling actor number,
 * and a visibility override, each override paired with a reset.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player {
    public interface IPlayerController {
        public IPlayerProxy Proxy { get; }
        /// <summary>
        /// The lower-case name matches Component.transform, so a MonoBehaviour implementer
        /// satisfies it without extra code.
        /// </summary>
        public Transform transform { get; }
        public void OverrideMenuAction(InputAction action);
        public void ResetMenuAction();
    }

    public interface IPlayerProxy {
        public Transform Head { get; }
        public Transform LeftHand { get; }
        public Transform RightHand { get; }
        public Transform Body { get; }
        public Transform Transform { get; }
        public int ControllerActorNumber { get; }

        public void OverrideVisibility(PlayerVisibility visibility);
        public void ResetVisibility();
    }
}
