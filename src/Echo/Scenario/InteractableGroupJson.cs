using System;
namespace Echo.Scenario {
    [Serializable]
    public struct InteractableGroupJson {
        /// <summary>
        /// An int id, unlike the string identifiers of the other JSON structs.
        /// </summary>
        public int id;
        public string modelIdentifier;
        public string groupContent; //json string that contains the class InteractableGroup
    }
}
