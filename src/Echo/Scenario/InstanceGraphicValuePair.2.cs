using System;
using Echo.Shared;

using UnityEngine;

namespace Echo.Scenario {
    [Serializable]
    public struct InstanceGraphicValuePair {
        /// <summary>
        /// Both fields are floats and default to zero in an unset pair.
        /// </summary>
        public float instanceValue; 
        public float graphicValue;
    }
}
