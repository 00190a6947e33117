using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Shows a string parameter in a TextMesh Pro text.
    /// </summary>
    public class ParameterText : ParameterComponent<StringInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private TMP_Text _textMesh;

        private void OnValidate()
        {
            if (!Application.isPlaying) return;
            OnChangeStateRequest();
        }

        public override void OnChangeStateRequest()
        {
            // With no text component assigned, the value is ignored instead of throwing.
            if (_textMesh == null) return;
            
            UpdateText();
        }

        private void UpdateText()
        {
            _textMesh.text = Instance.currentValue;
        }
    }
}
