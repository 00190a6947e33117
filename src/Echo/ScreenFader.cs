using System;
using System.Collections;
using UnityEngine;

namespace Echo
{
    public abstract class ScreenFader : MonoBehaviour
    {
        /// <summary>
        /// Used as the duration of every animated fade.
        /// </summary>
        [SerializeField] protected float _fadeTime = .5f;

        //I need two bools because the room creation canvases are not deactivated on a fade out and during the fade in deactivation only works if the canvas is on  
        [SerializeField]
        private bool _fadedOutOnStart;
        [SerializeField]
        private bool _autoFadeInStart;

        public float DefaultFadeTime => _fadeTime;
        
        /// <summary>
        /// Sets alpha instantly to a specific <paramref name="alpha"/> value 
        /// </summary> 
        public abstract void SetFadeDirectly(float alpha);
        
        /// <summary>
        /// Sets alpha instantly to a specific <paramref name="alpha"/> and <paramref name="color"/> value 
        /// </summary> 
        public abstract void SetFadeDirectly(float alpha, Color color);
        
        /// <summary>
        /// Fades the screen in or out depending on the <paramref name="fadeIn"/> value with specified <paramref name="color"/> method.
        /// </summary> 
        public abstract void FadeScreen(bool fadeIn, bool instant, Color color, Action callback = null);
        
        /// <summary>
        /// Fades the screen in or out depending on the <paramref name="fadeIn"/> value. Can be awaited.
        /// </summary> 
        public abstract IEnumerator FadeScreenRoutine(bool fadeIn);
        
        /// <summary>
        /// Fades the screen in or out depending on the <paramref name="fadeIn"/> value with default color. Can add an optional method.
        /// </summary> 
        public abstract void FadeScreen(bool fadeIn, bool instant, Action callback = null);


        private void Start()
        {
            // Faded out on start without auto fade-in jumps straight to opaque. Otherwise the
            // screen animates in from opaque.
            if (_fadedOutOnStart)
            {
                if (_autoFadeInStart)
                {
                    FadeScreen(true, false);
                }
                else
                {
                    FadeScreen(false, true);
                }
            }
            else
            {
                FadeScreen(true, false);
            }
        }

        [ContextMenu("FadeIn")]
        public void FadeIn()
        {
            FadeScreen(true, false);
        }

        [ContextMenu("FadeOut")]
        public void FadeOut()
        {
            FadeScreen(false, false);
        }

        protected void Disable()
        {
            gameObject.SetActive(false);
        }
    }
}
