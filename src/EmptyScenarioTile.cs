using Echo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;

public class EmptyScenarioTile : MonoBehaviour
{
    [Header("Tile Components")]
    public TMP_Text tileText;
    [SerializeField] private LocalizedString scenarioTileNoScenarios;

    /// <summary>
    /// Only index 0 of an empty scenario list shows the message, so extra placeholder tiles stay
    /// blank.
    /// </summary>
    public void SetStyleFromListIndex(int scenarioCount, int index)
    {
        if (scenarioCount == 0 && index == 0)
        {
            LocalizationUtility.SetLocalizedString(tileText, scenarioTileNoScenarios);
        }
        else
        {
            tileText.text = "";
        }
    }

    /// <summary>
    /// Requires a LayoutElement on the same object.
    /// </summary>
    public void SetTileSize(float height)
    {
        GetComponent<LayoutElement>().preferredHeight = height;
    }

}
