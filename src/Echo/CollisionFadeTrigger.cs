/*
 * Fades the screen toward a solid color while this trigger overlaps a collider on the
 * ModelCollision layer, and fades back when the overlap ends. Trigger enter and exit only choose a
 * direction in _fadeState. Update then steps _currentAlpha each frame and pushes it to the shared
 * screen fade until it reaches 1 or 0. Explore-state and lobby-rejoin events switch the behaviour
 * off during loading and back on afterwards through _canFade.
 */
using UnityEngine;

namespace Echo
{
    public class CollisionFadeTrigger : MonoBehaviour
    {
        /// <summary>
        /// _fadeSpeed is the alpha change per second; at 2 a full fade takes 0.5 seconds, which is
        /// 0.04 per frame at a 0.02 second delta.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private float _fadeSpeed = 2f;
        [SerializeField] private Color _fadeColor = Color.black;

        private FadeState _fadeState;
        private int _collisionLayer;
        /// <summary>
        /// Kept between frames, so a reversed direction continues from the current alpha instead of
        /// jumping to 0 or 1.
        /// </summary>
        private float _currentAlpha;

        private bool _canFade;


        private void Awake()
        {
            // NameToLayer returns -1 for an unknown layer name, and then no collider's layer can
            // match.
            _collisionLayer = LayerMask.NameToLayer("ModelCollision");
            _currentAlpha = 0f;

            EchoExplore.ExploreStateChanged += OnExploreStateChanged;

            EchoExplore.multiplayer.RejoiningLobbyScene += OnRejoiningLobbyScene;
            EchoExplore.multiplayer.RejoinedLobbyScene += OnRejoinedLobbyScene;
        }

        private void Start()
        {
            EnableFade();
        }


        private void OnRejoiningLobbyScene()
        {
            DisableFade();
        }

        private void OnRejoinedLobbyScene()
        {
            EnableFade();
        }

        private void OnExploreStateChanged(ExploreState newStatus)
        {
            switch (newStatus)
            {
                // While a scenario loads, fading stops and any direction already chosen is
                // dropped.
                case ExploreState.LOADING_SCENARIO:
                    DisableFade();
                    break;

                case ExploreState.LOADED_SCENARIO:
                    EnableFade();
                    break;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!EchoExplore.InitializedExporeMode)
                return;

            if (!_canFade)
                return;

            if (other.gameObject.layer != _collisionLayer)
                return;

            // Only records the direction; the alpha itself changes in Update.
            _fadeState = FadeState.FadingIn;
        }

        private void OnTriggerExit(Collider other)
        {
            if (!EchoExplore.InitializedExporeMode)
                return;

            if (!_canFade)
                return;

            if (other.gameObject.layer != _collisionLayer)
                return;

            _fadeState = FadeState.FadingOut;
        }

        private void Update()
        {
            if (!EchoExplore.InitializedExporeMode)
                return;

            if (!_canFade)
                return;

            switch(_fadeState)
            {
                case FadeState.FadingIn:
                    FadeIn();
                    break;

                case FadeState.FadingOut:
                    FadeOut();
                    break;
            }
        }

        private void FadeOut()
        {
            _currentAlpha = Mathf.Clamp01(_currentAlpha - Time.deltaTime * _fadeSpeed);

            EchoExplore.screen.Fade.SetFadeDirectly(_currentAlpha, _fadeColor);

            // Clamp01 yields exactly 0 at the bottom, so this exact comparison does end the fade.
            if (_currentAlpha == 0f)
                _fadeState = FadeState.None;
        }

        private void FadeIn()
        {
            _currentAlpha = Mathf.Clamp01(_currentAlpha + Time.deltaTime * _fadeSpeed);

            EchoExplore.screen.Fade.SetFadeDirectly(_currentAlpha, _fadeColor);

            if (_currentAlpha == 1f)
                _fadeState = FadeState.None;
        }

        private void DisableFade()
        {
            _fadeState = FadeState.None;
            // _currentAlpha is kept, so the screen stays at its last alpha until a later trigger
            // event fades from there.
            _canFade = false;
        }

        private void EnableFade()
        {
            _canFade = true;
        }


        private enum FadeState
        {
            None,
            FadingIn,
            FadingOut
        }
    }
}
