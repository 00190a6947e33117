using UnityEngine;
using TMPro;

public class FadeableElement : MonoBehaviour
{
    [Header("Visibility Settings")]
    [SerializeField] private float fadeDuration = 0.25f;
    [SerializeField] private bool deactivateOnDisable = true;

    /// <summary>
    /// Tracks the intended state, which may be ahead of the alpha while a fade runs.
    /// </summary>
    private bool isEnabled;

    void OnEnable()
    {
        // Requires a CanvasGroup on this object; the fields below assume the same.
        isEnabled = this.gameObject.activeInHierarchy && this.GetComponent<CanvasGroup>().alpha > 0f;
    }

    public void Toggle(bool enable, bool instant)
    {
        if (enable) Enable(instant);
        else Disable(instant);
    }

    public void Enable(bool instant)
    {
        // Calls that match the current state are ignored, so repeated calls don't restart fades.
        if (!isEnabled)
        {
            if (instant)
            {
                GetComponent<CanvasGroup>().alpha = 1f;
                gameObject.SetActive(true);
            }
            else{
                // An inactive object is set to alpha 0 before activation so it doesn't flash at
                // its old alpha.
                if (!gameObject.activeInHierarchy)
                {
                    GetComponent<CanvasGroup>().alpha = 0f;
                    gameObject.SetActive(true);
                }
                
                // Fade-in waits one fadeDuration first, for example 0.25s of delay plus 0.25s of
                // fade, so a fade-out can finish.
                LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1f, fadeDuration).setDelay(fadeDuration).setOnComplete(OnEnabled);
            }

            isEnabled = true;
        }
    }

    public void Disable(bool instant)
    {
        if (isEnabled)
        {
            if (instant)
            {
                GetComponent<CanvasGroup>().alpha = 0f;
                if (deactivateOnDisable)
                {
                    gameObject.SetActive(false);
                }
            }
            else{
                // The object is deactivated only when this tween completes; the earlier fade-in
                // tween is not cancelled.
                LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 0f, fadeDuration).setOnComplete(OnDisabled);
            }

            isEnabled = false;
        }
    }

    private void OnEnabled()
    {
        
    }

    private void OnDisabled()
    {
        if (deactivateOnDisable && !isEnabled)
        {
            gameObject.SetActive(false);
        }
    }
}
