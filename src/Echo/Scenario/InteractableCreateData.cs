/*
 * Creation data for one interactable: its identifier, a group id and a highlight rectangle string,
 * each level with a validity check.
 */
using System;
using UnityEngine;

namespace Echo.Scenario
{
    [Serializable]
    public struct InteractableCreateData
    {
        public string interactableIdentifier;
        public InteractableCreateContent interactableContent;
        
        /// <summary>
        /// Valid only when the identifier and the nested highlightRect are both non-empty. groupId
        /// is never checked, so 0 or -1 pass.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(interactableIdentifier) && interactableContent.IsValid();
        }
    }
    
    [Serializable]
    public struct InteractableCreateContent
    {
        public int groupId;
        public string highlightRect;

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(highlightRect);
        }
    }
}
