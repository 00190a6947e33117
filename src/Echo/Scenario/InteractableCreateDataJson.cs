/*
 * Serializable pair of an interactable identifier and its content string.
 */
using System;

namespace Echo.Scenario {
    [Serializable]
    public struct InteractableCreateDataJson {
        public string interactableIdentifier;
        public string interactableContent;
    }

}
