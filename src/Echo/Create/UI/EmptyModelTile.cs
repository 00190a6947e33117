using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class EmptyModelTile : MonoBehaviour
    {
        [Header("Tile Components")]
        public TMP_Text tileText;
    
        public void SetStyleFromListIndex(int scenarioCount, int index)
        {
            // Same rule as the empty list rows: the text only appears on index 0 when the count is
            // zero.
            tileText.text = (scenarioCount == 0 && index == 0) ? "Geen models" : string.Empty;
        }
        public void SetTileSize(float height)
        {
            GetComponent<LayoutElement>().preferredHeight = height;
        }
    }
}
