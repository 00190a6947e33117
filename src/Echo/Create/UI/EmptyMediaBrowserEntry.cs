using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class EmptyMediaBrowserEntry : MonoBehaviour
    {
        [Header("Entry Components")]
        public TMP_Text tileText;

        public void SetStyleFromListIndex(int scenarioCount, int index)
        {
            // Only the first empty row of a list that has no entries shows the notice; all others
            // are blank.
            tileText.text = (scenarioCount == 0 && index == 0) ? "Geen bestanden" : "";
        }
        public void SetEntryHeight(float height)
        {
            GetComponent<LayoutElement>().preferredHeight = height;
        }
    }
}
