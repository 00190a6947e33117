using UnityEngine;
using TMPro;
namespace Echo.Create.UI
{
    /// <summary>
    /// Library row that only shows a text, such as a notice that nothing is there.
    /// </summary>
    public class EmptyLibraryListEntry : LibraryListEntry
    {
        [SerializeField] private TMP_Text _text;

        public void SetEntryData(string text)
        {
            _text.text = text;
        }
    }
}
