using Echo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;

public class EmptyInteractableTile : MonoBehaviour
{
    [Header("Tile Components")]
    public TMP_Text tileText;
    [SerializeField] private LocalizedString _nointeractables;

    /// <summary>
    /// Only the first empty tile, when the list has no interactables, shows the message; other
    /// tiles stay blank.
    /// </summary>
    public void SetStyleFromListIndex(int interactableCount, int index)
    {
        if (interactableCount == 0 && index == 0)
        {
            LocalizationUtility.SetLocalizedString(tileText, _nointeractables);
        }
        else
        {
            tileText.text = "";
        }
    }
    /// <summary>
    /// This overload toggles the text object instead of clearing its contents.
    /// </summary>
    public void SetStyleFromListIndex(int interactableCount)
    {
        tileText.gameObject.SetActive(interactableCount == 0);
    }

}
