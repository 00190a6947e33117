/*
 * Visibility override for a player proxy: none, transparent or rendered, with values 0 to 2.
 */
using UnityEngine;

namespace Echo.Shared.Player {
    public enum PlayerVisibility {
        [InspectorName("None")] NONE = 0,
        [InspectorName("Transparent")] TRANSPARENT = 1,
        [InspectorName("Rendered")] RENDERED = 2
    }
}
