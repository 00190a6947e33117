using UnityEngine;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Driver that ignores input, used when desktop controls are NONE.
    /// </summary>
    public class NoPlayerInputDriver : PlayerInputDriver
    {
        public NoPlayerInputDriver(PlayerInputControlOptions options) : base(options) { }

        /// <summary>
        /// Nothing here reads options, so this driver needs no devices or actions.
        /// </summary>
        public override void OnAwake(Transform transform, Camera camera) { }
        public override void OnUpdate(Transform transform) { }
        public override void OnLateUpdate(Transform transform) { }
    }
}
