// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TMP_FontAsset (TextMesh Pro): the text and its font, held as data.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;

        public string text
        {
            get => m_text;
            set => m_text = value;
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
