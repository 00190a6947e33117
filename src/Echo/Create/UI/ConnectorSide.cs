/*
 * Eight connector sides, each with a fixed value from 0 to 7. InspectorName only changes the label
 * shown in the Unity Inspector, so serialized data stores the numbers.
 */
using UnityEngine;

namespace Echo.Create.UI {
    public enum ConnectorSide {
        [InspectorName("Top")] TOP = 0,
        [InspectorName("Bottom")] BOTTOM = 1,
        [InspectorName("Left")] LEFT = 2,
        [InspectorName("Right")] RIGHT = 3,
        /// <summary>
        /// The four corners take values 4 to 7, after the four edges.
        /// </summary>
        [InspectorName("TopLeft")] TOP_LEFT = 4,
        [InspectorName("TopRight")] TOP_RIGHT = 5,
        [InspectorName("BottomLeft")] BOTTOM_LEFT = 6,
        [InspectorName("BottomRight")] BOTTOM_RIGHT = 7
    }
}
