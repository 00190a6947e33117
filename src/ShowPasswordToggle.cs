using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class ShowPasswordToggle : MonoBehaviour
{

    public TMP_InputField.ContentType m_ShowContentType;
    public TMP_InputField.ContentType m_HideContentType;

    /// <summary>
    /// ForceLabelUpdate redraws the text so the changed content type shows at once.
    /// </summary>
    public void ShowPassword(bool _Show)
    {
        if (_Show)
        {
            GetComponent<TMP_InputField>().contentType = m_ShowContentType;
        }
        else
        {
            GetComponent<TMP_InputField>().contentType = m_HideContentType;
        }

        GetComponent<TMP_InputField>().ForceLabelUpdate();
    }
}
