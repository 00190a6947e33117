using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo
{
    /// <summary>
    /// Gets color from scene's <code>ColorPresetSystem</code> and applies it to
    /// Image/TMP_Text on this element.
    /// </summary>
    public class SetColorPreset : MonoBehaviour
    {
        [SerializeField]
        private ColorPresetSystem.ColorTypes color;
        
        /// <summary>
        /// Sets the colour on both an Image and a TMP_Text when the object has both components.
        /// </summary>
        public virtual void SetColor(ColorPresetSystem colorPresetSystem)
        {
            var image = GetComponent<Image>();
            
            if (image != null)
            {
                image.color = colorPresetSystem.GetPresetColor(color);
            }

            var tmpText = GetComponent<TMP_Text>();
            if (tmpText != null)
            {
                tmpText.color = colorPresetSystem.GetPresetColor(color);
            }
        }

        private void OnEnable()
        {
            var colorPresetSystem = FindObjectOfType<ColorPresetSystem>();
            if (colorPresetSystem != null)
            {
                SetColor(colorPresetSystem);
            }
        }

        /// <summary>
        /// Runs in the editor as well, so the preset colour is shown while editing.
        /// </summary>
        private void OnValidate()
        {
            var colorPresetSystem = FindObjectOfType<ColorPresetSystem>();
            if (colorPresetSystem != null)
            {
                SetColor(colorPresetSystem);
            }
        }
    }
}
