using System;

using UnityEngine;

namespace Echo.Scenario {
    [Serializable]
    public struct ModelData {
        /// <summary>
        /// Same posX,posY,posZ,rotY format: position (0,3,-3), no Y rotation.
        /// </summary>
        public const string DEFAULT_SPECTATOR_CAMERA_POSITION = "0,3,-3,0";

        public string modelIdentifier; //sha256 of the file loaded into the asset bundle
        public ModelContent modelContent;
    }
}
