using Echo.Audio;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Plays or stops an AudioSource from a boolean parameter, with an optional automatic stop
    /// after a set duration.
    /// </summary>
    public class ParameterToggleSound : ParameterComponent<BooleanInstance>
    {
        [Header("Graphic Values")]
        [SerializeField][Tooltip("The duration after which the sound should stop playing. If set to 0, the sound will not be stopped by the parameter.")]
        private float _duration;
        [SerializeField]
        private AudioSource _audioSource;
        
        private Coroutine _stopSoundAfterDurationRoutine;
        
        private void OnValidate()
        {
            if (!Application.isPlaying) return;
            OnChangeStateRequest();
        }

        public override void OnPause()
        {
            base.OnPause();
            ToggleSound(false);
        }

        public override void OnStop()
        {
            base.OnStop();
            ToggleSound(false);
        }
        
        public override void OnContinue()
        {
            base.OnContinue();
            // Continuing reapplies the current value, so a sound that was on starts again from the
            // beginning.
            OnChangeStateRequest();
        }

        public override void OnChangeStateRequest()
        {
            var newValue = Instance.currentValue;
            ToggleSound(newValue);
        }
        
        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            foreach (var value in ParameterEnumValues.DEFAULT_BOOLEAN_VALUES)
            {
                AddEnumValueToJson(json, value);
            }
        }

        private void ToggleSound(bool newValue)
        {
            if (newValue)
            { 
                // A sound that is already playing is not restarted, and its timer is not reset.
                if (_audioSource.isPlaying) return; 
                _audioSource.Play();
                
                if (_duration == 0f) return;
                // Any earlier timer is stopped so an old routine cannot cut a new playback short.
                if (_stopSoundAfterDurationRoutine != null) StopCoroutine(_stopSoundAfterDurationRoutine);
                _stopSoundAfterDurationRoutine = StartCoroutine(StopSoundAfterDurationRoutine());
            }
            else
            {
                if (_audioSource.isPlaying) _audioSource.Stop();
            }
        }

        private System.Collections.IEnumerator StopSoundAfterDurationRoutine()
        {
            // WaitForSeconds uses scaled time, so a time scale of zero holds the stop back.
            yield return new WaitForSeconds(_duration);
            _audioSource.Stop();
        }
    }
}
