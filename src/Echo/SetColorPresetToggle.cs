using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo
{
    /// <summary>
    /// Gets color from scene's <code>ColorPresetSystem</code> and applies it to
    /// Image/TMP_Text on this element.
    /// Also allows for applying another color when the value of <code>isOn</code> is <b>true</b>.
    /// </summary>
    public class SetColorPresetToggle : SetColorPreset
    {
        [SerializeField]
        private ColorPresetSystem.ColorTypes onColor;

        [SerializeField]
        private ColorPresetSystem.ColorTypes offColor;
        
        public bool isOn;

        private ColorPresetSystem storedColorPresetSystem;
        
        /// <summary>
        /// Uses onColor or offColor instead of the base color field, and remembers the system so
        /// Toggle can reapply colours later.
        /// </summary>
        public override void SetColor(ColorPresetSystem colorPresetSystem)
        {
            var image = GetComponent<Image>();
            
            if (image != null)
            {
                image.color = colorPresetSystem.GetPresetColor(isOn ? onColor : offColor);
            }

            var tmpText = GetComponent<TMP_Text>();
            if (tmpText != null)
            {
                tmpText.color = colorPresetSystem.GetPresetColor(isOn ? onColor : offColor);
            }

            storedColorPresetSystem = colorPresetSystem;
        }
        
        /// <summary>
        /// Relies on SetColor having run at least once, for example from OnEnable, so that a colour
        /// preset system has been stored.
        /// </summary>
        public void Toggle(bool on)
        {
            isOn = on;
            SetColor(storedColorPresetSystem);
        }
    }
}
