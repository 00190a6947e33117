using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Echo
{
    public class DesktopScreenFader : ScreenFader
    {
        private CanvasGroup _canvasGroup;
        private Image _image;
        private Color _defaultColor;
        
        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _image = GetComponent<Image>();
            _defaultColor = _image.color;
        }
        
        public override void SetFadeDirectly(float alpha)
        {
            SetFadeDirectly(alpha, _defaultColor);
        }

        /// <summary>
        /// The object is activated before the colour is applied and deactivated only when alpha is
        /// exactly zero, so a fader at alpha 0 never stays active.
        /// </summary>
        public override void SetFadeDirectly(float alpha, Color color)
        {
            if (alpha > 0)
            {
                gameObject.SetActive(true);
            }
            
            _image.color = color;
            _canvasGroup.alpha = alpha;
            
            if (alpha == 0)
            {
                gameObject.SetActive(false);
            }
        }
        
        public override void FadeScreen(bool fadeIn, bool instant, Color color, Action callback = null)
        {
            gameObject.SetActive(true);
            _image.color = color;
            var startAlpha = fadeIn ? 1.0f : 0.0f;
            var targetAlpha = fadeIn ? 0.0f : 1.0f;
            
            if (instant)
            {
                _canvasGroup.alpha = targetAlpha;
                callback?.Invoke();
                // Fading in ends fully transparent, so the overlay object is deactivated. After a
                // fade out it stays active and opaque.
                if (fadeIn)
                {
                    Disable();
                }
            }
            else
            {
                if (fadeIn)
                {
                    // Deactivation is added after any caller callback, so it runs after that
                    // callback once the tween completes.
                    callback += Disable;
                }
                
                // Unity's default object fader can't handle interruptions. Setting the alpha causes
                // the fade to start over without issue.
                _canvasGroup.alpha = startAlpha;
                LeanTween.alphaCanvas(_canvasGroup, targetAlpha, _fadeTime).setOnComplete(callback);
            }
        }


        public override IEnumerator FadeScreenRoutine(bool fadeIn)
        {
            gameObject.SetActive(true);
            var startAlpha = fadeIn ? 1.0f : 0f;
            var targetAlpha = fadeIn ? 0f : 1.0f;

            var time = _fadeTime;
            
            _canvasGroup.alpha = startAlpha;

            // The lerp runs before time is reduced, so the last frame can fall short of the target
            // alpha. With fade time 0.5 and a 0.2 s frame, alphas are 0, 0.4, 0.8 and the loop
            // ends.
            while(time > 0)
            {
                _canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, 1 - (time / _fadeTime));
                time -= Time.deltaTime;
                yield return null;
            }

            if (fadeIn)
            {
                Disable();
            }
        }
        
        public override void FadeScreen(bool fadeIn, bool instant, Action callback = null)
        {
            FadeScreen(fadeIn, instant, _defaultColor, callback);
        }
    }
}
