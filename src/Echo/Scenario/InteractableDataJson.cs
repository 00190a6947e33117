/*
 * Serializable interactable record: its identifier, a linked model identifier and a content
 * string.
 */
using System;

namespace Echo.Scenario {
    [Serializable]
    public struct InteractableDataJson {
        public string interactableIdentifier;
        public string modelIdentifier;
        public string interactableContent;
    }
}
