using System;
using System.Collections;
using UnityEngine;

namespace Echo
{
    public class VRScreenFader : ScreenFader
    {
        /// <summary>
        /// Shader property names that the fade material must expose.
        /// </summary>
        private string COLOR_PROPERTY_NAME = "_OverlayColor";
        private string ALPHA_PROPERTY_NAME = "_AlphaValue";
        
        private Material _fadeMaterial;
        private Color _defaultColor;
        
        private void Awake()
        {
            // Renderer.material returns an instance of the material, so fades affect only this
            // renderer.
            _fadeMaterial = GetComponent<Renderer>().material;
            
            _defaultColor = _fadeMaterial.GetColor(COLOR_PROPERTY_NAME);
        }
        
        public override void SetFadeDirectly(float alpha)
        {
            SetFadeDirectly(alpha, _defaultColor);
        }

        public override void SetFadeDirectly(float alpha, Color color)
        {
            _fadeMaterial.SetColor(COLOR_PROPERTY_NAME, color);
            _fadeMaterial.SetFloat(ALPHA_PROPERTY_NAME, alpha);
        }
        
        /// <summary>
        /// The colour argument is unused here.
        /// </summary>
        public override void FadeScreen(bool fadeIn, bool instant, Color color, Action callback = null)
        {
            var startAlpha = fadeIn ? 1 : 0;
            var targetAlpha = fadeIn ? 0 : 1;
            
            if (instant)
            {
                _fadeMaterial.SetFloat(ALPHA_PROPERTY_NAME, targetAlpha);
                callback?.Invoke();
                return;
            }

            StartCoroutine(TweenMaterialAlpha(startAlpha, targetAlpha, _fadeTime, callback));
        }

        public override IEnumerator FadeScreenRoutine(bool fadeIn)
        {
            var startAlpha = fadeIn ? 1.0f : 0f;
            var targetAlpha = fadeIn ? 0f : 1.0f;

            var time = _fadeTime;
            
            _fadeMaterial.SetFloat(ALPHA_PROPERTY_NAME, startAlpha);

            while(time > 0)
            {
                // Time is reduced before the lerp, so the last step can overshoot. With fade time
                // 0.5 and time reaching -0.1, the lerp factor is 1.2 and Mathf.Lerp clamps it to
                // the target.
                time -= Time.deltaTime;

                var alpha = Mathf.Lerp(startAlpha, targetAlpha, 1 - (time / _fadeTime));
                _fadeMaterial.SetFloat(ALPHA_PROPERTY_NAME, alpha);
                yield return null;
            }
        }
        
        public override void FadeScreen(bool fadeIn, bool instant, Action callback = null)
        {
            FadeScreen(fadeIn, instant, _defaultColor, callback);
        }
        
        private IEnumerator TweenMaterialAlpha(float startAlpha, float targetAlpha, float time, Action callback)
        {
            var elapsedTime = 0f;

            // The lerp factor is clamped, so the last frame sets the exact target before the
            // callback runs. A time of zero skips the loop and invokes the callback at once.
            while (elapsedTime < time)
            {
                elapsedTime += Time.deltaTime;

                float newAlpha = Mathf.Lerp(startAlpha, targetAlpha, elapsedTime / time);

                _fadeMaterial.SetFloat(ALPHA_PROPERTY_NAME, newAlpha);

                yield return null;
            }
            
            callback?.Invoke();
        }
    }
}
