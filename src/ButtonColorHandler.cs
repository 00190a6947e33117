using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Tints all child images on hover and restores the colours captured in Start.
/// </summary>
public class ButtonColorHandler : MonoBehaviour
{
    public Button button;
    public Color highlightColor;
    public float highlightFactor = 0.5f;

    private Image[] childImages;
    private Color[] originalColors;
    
    
    private void Start()
    {
        childImages = GetComponentsInChildren<Image>();
        originalColors = new Color[childImages.Length];
        for (int i = 0; i < childImages.Length; i++)
        {
            originalColors[i] = childImages[i].color;
        }
    }

    public void OnPointerEnter()
    {

        for (int i = 0; i < childImages.Length; i++)
        {
            // The colours are multiplied per channel, e.g. white (1,1,1) times a highlight of
            // (0.5,0.5,1) gives (0.5,0.5,1).
            childImages[i].color = originalColors[i] * highlightColor;
        }

    }

    public void OnPointerExit()
    {
        for (int i = 0; i < childImages.Length; i++)
        {
            childImages[i].color = originalColors[i];
        }

    }
}
