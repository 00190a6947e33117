using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Blinks a shader keyword at a frequency given by a float parameter; 0 keeps it off and
    /// positive infinity keeps it on.
    /// </summary>
    public class ParameterToggleMaterialPropertyFrequency : ParameterComponent<FloatInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private string _materialProperty = "_EMISSION";
        [SerializeField] private Renderer[] _renderers;

        /// <summary>
        /// Tracks the keyword state of each renderer by index, so a toggle flips every renderer
        /// from its own current state.
        /// </summary>
        private bool[] _materialPropertyStates;
        
        private float _updateTime;
        private float _timeSinceLastUpdate;
        
        private bool _initialized;
        
        private void Awake()
        {
            SetUpdateTime(Instance.currentValue);
        }

        private void Start()
        {
            // Reading the states is left until Start so the renderer materials are set up first;
            // OnValidate waits on the _initialized flag.
            InitializeRenderers();
        }

        private void OnValidate()
        {
            if (!Application.isPlaying || !_initialized) return;
            OnChangeStateRequest();
        }
        
        public override void OnChangeStateRequest()
        {
            var frequency = Instance.currentValue;

            // Zero and infinity end with a return and leave _updateTime unchanged; Update relies
            // on the wildcard check to stop blinking for them.
            if (frequency == 0f)
            {
                SetMaterialPropertyOnRenderers(false);
                return;
            }
            
            if (float.IsPositiveInfinity(frequency))
            {
                SetMaterialPropertyOnRenderers(true);
                return;
            }
            
            SetUpdateTime(frequency);
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            // The wildcards give authors fixed off and on values besides a numeric frequency.
            AddWildcardToJson(json, "false-float", "Uit");
            AddWildcardToJson(json, "true-float", "Aan");
        }

        private void SetUpdateTime(float frequency)
        {
            // Gives the seconds per toggle, for example 2 Hz gives 0.5 s; a zero frequency gives
            // infinity here.
            _updateTime = 1f / frequency;
        }

        private void Update()
        {
            if (!Instance.IsUpdateReady) return;
            
            // Ignore wildcards.
            if (ParameterWildcards.IsBooleanFloat(Instance.currentValue)) return;
            
            _timeSinceLastUpdate += Time.deltaTime;

            if (_timeSinceLastUpdate < _updateTime) return;

            // Resetting to zero instead of subtracting lets timing slip, so after a long frame the
            // toggle takes place once and not several times.
            _timeSinceLastUpdate = 0f;
            ToggleMaterialPropertyOnRenderers();
        }

        private void SetMaterialPropertyOnRenderers(bool value)
        {
            for (var i = 0; i < _renderers.Length; ++i)
            {
                if (value)
                {
                    _renderers[i].material.EnableKeyword(_materialProperty);
                }
                else
                {
                    _renderers[i].material.DisableKeyword(_materialProperty);
                }
                
                _materialPropertyStates[i] = value;
            }
        }

        private void ToggleMaterialPropertyOnRenderers()
        {
            for (var i = 0; i < _renderers.Length; ++i)
            {
                var state = _materialPropertyStates[i];

                if (state)
                {
                    _renderers[i].material.DisableKeyword(_materialProperty);
                }
                else
                {
                    _renderers[i].material.EnableKeyword(_materialProperty);
                }
                
                _materialPropertyStates[i] = !state;
            }
        }

        private void InitializeRenderers()
        {
            _materialPropertyStates = new bool[_renderers.Length];
            for (var i = 0; i < _materialPropertyStates.Length; ++i)
            {
                _materialPropertyStates[i] = _renderers[i].material.IsKeywordEnabled(_materialProperty);
            }

            _initialized = true;
        }
    }
}
