/*
 * Serializable model description: a title, image and catalog file names, and the spectator
 * location kept as one comma-separated string.
 */
using System;

using UnityEngine;

namespace Echo.Scenario {
    [Serializable]
    public struct ModelContent {
        public string title;
        public string imageFileName;
        public string catalogFileName;

        [Tooltip("Expected format: posX,posY,posZ,rotY")]
        public string spectatorLocation;
    }
}
