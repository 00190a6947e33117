using Echo.Audio;
using Echo.Shared;
using Newtonsoft.Json.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

namespace Echo.Scenario
{
    /// <summary>
    /// Drives an AudioSource volume from a float parameter and mutes it while paused or stopped.
    /// </summary>
    public class ParameterSoundVolume : ParameterComponent<FloatInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private AudioSource _audioSource; 

        public override void OnChangeStateRequest()
        {
            UpdateVolume();
        }

        public override void OnPause()
        {
            base.OnPause();
            // Pausing mutes instead of stopping playback, so continuing resumes at the same point
            // with the parameter volume.
            _audioSource.volume = 0;
        }

        public override void OnContinue()
        {
            base.OnContinue();
            UpdateVolume();
        }

        public override void OnStop()
        {
            base.OnStop();
            _audioSource.volume = 0;
        }

        private void UpdateVolume()
        {
            _audioSource.volume = Instance.currentValue;
        }
    }
}
