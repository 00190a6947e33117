/*
 * Desktop control modes, plus a player-controller contract that extends IPlayerController so a
 * caller can override which desktop controls are active and later reset them.
 */
using Photon.Compression;

using UnityEngine;

namespace Echo.Shared.Player {
    public enum DesktopPlayerControls {
        [InspectorName("None")] NONE = 0,
        [InspectorName("Keyboard")] KEYBOARD = 1,
        [InspectorName("Keyboard & Mouse")] KEYBOARD_AND_MOUSE = 2
    }

    public interface IDesktopPlayerController : IPlayerController {
        public void OverrideDesktopControls(DesktopPlayerControls controls);
        public void ResetDesktopControls();
    }
}
