using Echo.Scenario;
using UnityEngine;

namespace Echo.Create.UI
{
    public class InteractableCreateDataEntry : CreateDataEntry
    {
        public InteractableCreateData data;

        /// <summary>
        /// Library entries are identified by the interactable's identifier.
        /// </summary>
        public override string Identifier => data.interactableIdentifier;
    }
}
