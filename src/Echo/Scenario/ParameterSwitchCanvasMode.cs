using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Switches a canvas between world space and overlay according to a string parameter, keeping
    /// the world-space layout across the switch.
    /// </summary>
    public class ParameterSwitchCanvasMode : ParameterComponent<StringInstance>
    {
        /// <summary>
        /// Snapshot of the RectTransform layout, because switching to overlay lets the canvas take
        /// over the RectTransform.
        /// </summary>
        private readonly struct WorldSpaceCanvasState
        {
            private readonly Vector3 _position;
            private readonly Quaternion _rotation;
            private readonly Vector3 _scale;
            private readonly Vector2 _size;

            public WorldSpaceCanvasState(Canvas canvas)
            {
                var rectTransform = canvas.GetComponent<RectTransform>();
                _position = rectTransform.position;
                _rotation = rectTransform.rotation;
                _scale = rectTransform.localScale;
                _size = rectTransform.sizeDelta;
            }

            public void ApplyTo(Canvas canvas)
            {
                var rectTransform = canvas.GetComponent<RectTransform>();
                rectTransform.position = _position;
                rectTransform.rotation = _rotation;
                rectTransform.localScale = _scale;
                rectTransform.sizeDelta = _size;
            }
        }

        private const string DEFAULT_WORLD_SPACE_OPTION_NAME = "Klein Scherm";
        private const string DEFAULT_SCREEN_SPACE_OPTION_NAME = "Volledig Scherm";
        
        [Header("Graphic Values")]
        [SerializeField] private Canvas _canvas;
        
        /// <summary>
        /// Null until the first switch to overlay; switching back before then keeps the current
        /// transform.
        /// </summary>
        private WorldSpaceCanvasState? _worldSpaceState;
        
        [Header("Create")]
        [SerializeField] private string[] _dropdownOptions = new[] {DEFAULT_WORLD_SPACE_OPTION_NAME, DEFAULT_SCREEN_SPACE_OPTION_NAME};
        
        private readonly Dictionary<string, RenderMode> _renderModeMap = new();

        private void Awake()
        {
            // Index 0 always maps to world space and index 1 to overlay; OnValidate keeps the
            // array at exactly two entries.
            _renderModeMap.Add(_dropdownOptions[0], RenderMode.WorldSpace);
            _renderModeMap.Add(_dropdownOptions[1], RenderMode.ScreenSpaceOverlay);
        }

        private void OnValidate()
        {
            // In play mode, once the instance is linked to a controller, an Inspector edit only
            // reapplies the value, and the option array is not checked.
            if (Application.isPlaying && Instance.Controller != ParameterController.UNDETIRMINED)
            {
                OnChangeStateRequest();
                return;
            }
            
            // Default values.
            if (_dropdownOptions.Length != 2)
            {
                Debug.LogWarning("Dropdown options must have exactly 2 values. Resetting to default values.");
                _dropdownOptions = new[] {DEFAULT_WORLD_SPACE_OPTION_NAME, DEFAULT_SCREEN_SPACE_OPTION_NAME};
            }
        }

        public override void OnChangeStateRequest()
        {
            SwitchCanvasMode();
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);

            foreach (var option in _dropdownOptions)
            {
                AddEnumValueToJson(json, option);
            }
        }

        private void SwitchCanvasMode()
        {
            if (!_renderModeMap.TryGetValue(Instance.currentValue, out var worldSpaceMode))
            {
                Debug.LogWarning($"[Parameter] Mode {Instance.currentValue} not found in parameter {Instance.Title}");
                return;
            }
            
            // Switching to the mode already in use would overwrite the saved world-space state, so
            // it returns early.
            if (worldSpaceMode == _canvas.renderMode) return;

            switch (worldSpaceMode)
            {
                // The mode is set first and the snapshot applied after, so the restored layout is
                // not replaced by the mode change.
                case RenderMode.WorldSpace:
                    _canvas.renderMode = RenderMode.WorldSpace;
                    _worldSpaceState?.ApplyTo(_canvas);
                    break;
                case RenderMode.ScreenSpaceCamera:
                    Debug.LogWarning("Screen space camera is not supported for canvas mode.");
                    break;
                case RenderMode.ScreenSpaceOverlay:
                    // The snapshot has to be taken before the switch, while the RectTransform
                    // still holds the world-space values.
                    _worldSpaceState = new WorldSpaceCanvasState(_canvas);
                    _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    break;
                default:
                    break;
            }
        }
    }
}
