using UnityEngine;
using UnityEngine.UI;

public class ToggleSprite : MonoBehaviour
{
    [SerializeField] private Sprite _onSprite;
    [SerializeField] private Sprite _offSprite;

    private Image _targetImage;
    
    /// <summary>
    /// Assumes the Toggle's target graphic is an Image; any other graphic makes the cast throw.
    /// </summary>
    void Start()
    {
        _targetImage = (Image)GetComponent<Toggle>().targetGraphic;
    }

    public void SetSprite(bool isOn)
    {
        _targetImage.sprite = isOn ? _onSprite : _offSprite;
    }
} 
