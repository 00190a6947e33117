/*
 * Base for UI list entries that carry an identifier, title and thumbnail.
 */
using UnityEngine;

namespace Echo.Create.UI
{ 
    public abstract class CreateDataEntry
    {
        public abstract string Identifier { get; }
        public string title;
        public Texture2D thumbnail; 
    }
}
