/*
 * Shows a loading overlay with a message and an animated fill indicator. Show and Hide fade the
 * CanvasGroup on this object with LeanTween and switch whether it takes input. Show restarts the
 * indicator coroutine and Hide stops the tracked one. Hide deactivates the object only when its
 * fade-out tween completes.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo
{
    public class LoadingScreen : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI loadingText;
        [SerializeField] private Image loadingIndicator;
        [SerializeField] private float indicatorSpeed = 0.5f;

        /// <summary>
        /// Handle of the indicator coroutine, kept so Show and Hide can stop it; null when none is
        /// tracked.
        /// </summary>
        private Coroutine indicatorCoroutine;

        public void Show(string _LoadingText)
        {
            gameObject.SetActive(true);
            if (indicatorCoroutine != null)
            {
                StopCoroutine(indicatorCoroutine);
                indicatorCoroutine = null;
            }
            loadingText.text = _LoadingText;
            // Cancelling tweens on this object stops an unfinished fade-out from Hide from running
            // Disable after the screen is shown again.
            LeanTween.cancel(gameObject);
            LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1f, 0.25f);
            GetComponent<CanvasGroup>().interactable = true;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
            indicatorCoroutine = StartCoroutine(LoadingIndicator());
        }

        public void Hide()
        {
            LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 0f, 0.25f).setOnComplete(Disable);
            GetComponent<CanvasGroup>().interactable = false;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            if (indicatorCoroutine != null)
            {
                StopCoroutine(indicatorCoroutine);
                indicatorCoroutine = null;
            }
        }

        private void Disable()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Grows the fill up from the bottom, then shrinks it toward the top so the bar seems to
        /// travel upward, then starts a fresh run of itself. At the default speed of 0.5, each
        /// sweep takes about two seconds.
        /// </summary>
        private IEnumerator LoadingIndicator()
        {
            loadingIndicator.fillOrigin = (int)Image.OriginVertical.Bottom;

            while (loadingIndicator.fillAmount < 1f)
            {
                loadingIndicator.fillAmount += Time.deltaTime * indicatorSpeed;
                yield return new WaitForFixedUpdate();
            }

            loadingIndicator.fillOrigin = (int)Image.OriginVertical.Top;

            while (loadingIndicator.fillAmount > 0)
            {
                loadingIndicator.fillAmount -= Time.deltaTime * indicatorSpeed;
                yield return new WaitForFixedUpdate();
            }

            StartCoroutine(LoadingIndicator());
        }
    }
}
