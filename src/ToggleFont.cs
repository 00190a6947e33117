using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ToggleFont : MonoBehaviour
{
    [SerializeField] private TMP_FontAsset defaultFont;
    [SerializeField] private TMP_FontAsset selectedFont;

    private TMP_Text text;
    
    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<TMP_Text>();
    }

    public void Toggle(bool selected)
    {
        text.font = selected ? selectedFont : defaultFont;
    }
}
