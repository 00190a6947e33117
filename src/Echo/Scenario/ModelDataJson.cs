using System;

using UnityEngine;

namespace Echo.Scenario {
    [Serializable]
    public struct ModelDataJson {
        public string modelIdentifier; //sha256 of the file loaded into the asset bundle
        /// <summary>
        /// Content is a string here; ModelData holds it as a ModelContent struct.
        /// </summary>
        public string modelContent;
    }
}
