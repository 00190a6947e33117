using UnityEngine;
using UnityEngine.UI;
public class ScrollbarHider : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private Scrollbar _scrollbar;
    private void Start()
    {
        if(_canvasGroup == null)
            _canvasGroup = GetComponent<CanvasGroup>();
        if(_scrollbar == null)
            _scrollbar = GetComponent<Scrollbar>();
    }

    public void OnValueChanged()
    {
        // A scrollbar size of 1 means all content fits, so the bar is hidden; any smaller size
        // shows it.
        _canvasGroup.alpha = _scrollbar.size < 1 ? 1 : 0;
    }
}
