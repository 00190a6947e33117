using Photon.Voice.Unity;
using UnityEngine;

namespace Echo.Audio
{
    public partial class VoiceInteractor
    {
       private const string DEVICE_NAME_PLAYER_PREF_KEY = "AudioDeviceName";
       private const string MICROPHONE_SENSITIVITY_PLAYER_PREF_KEY = "AudioDeviceSensitivity";
       
        private readonly Recorder _recorder;
        private readonly AudioDeviceProvider _deviceProvider;
        
        public VoiceInteractor(AudioDeviceProvider deviceProvider, Recorder recorder)
        {
            _deviceProvider = deviceProvider;
            _recorder = recorder;
        }

        /// <summary>
        /// A saved name wins. Otherwise the recorder's current device name is stored, which may be
        /// null when not found.
        /// </summary>
        public void InitializeDeviceName()
        {
            string savedDevice = PlayerPrefs.GetString(DEVICE_NAME_PLAYER_PREF_KEY, string.Empty);
            if (!string.IsNullOrEmpty(savedDevice))
            {
                SetAudioDevice(savedDevice);
            }
            else
            {
                var currentDevice = _deviceProvider.GetDevice(_recorder);
                PlayerPrefs.SetString(DEVICE_NAME_PLAYER_PREF_KEY, currentDevice.displayName);
            }
        }
        
        public void InitializeMicrophoneSensitivity()
        {
            // -1 means unset. A saved value of exactly -1 is also treated as unset.
            float savedValue = PlayerPrefs.GetFloat(MICROPHONE_SENSITIVITY_PLAYER_PREF_KEY, -1);
            if (savedValue != -1)
            {
                SetMicrophoneSensitivity(savedValue);
            }
            else
            {
                float currentValue = _recorder.VoiceDetectionThreshold;
                PlayerPrefs.SetFloat(MICROPHONE_SENSITIVITY_PLAYER_PREF_KEY, currentValue);
            }
        }

        /// <summary>
        /// Switches the recorder to the listed device of that name and saves the name; an unknown
        /// name leaves the recorder and the saved name as they are.
        /// </summary>
        public void SetAudioDevice(string displayName)
        {
            AudioDeviceInfo device = _deviceProvider.GetDevice(displayName);
            if (!device.IsValid())
            {
                Debug.LogWarning($"[Voice] Audio device {displayName} not found.");
                return;
            }

            _recorder.MicrophoneType = device.type;
            _recorder.MicrophoneDevice = device.device;

            PlayerPrefs.SetString(DEVICE_NAME_PLAYER_PREF_KEY, device.displayName);
        }

        public AudioDeviceInfo GetCurrentDevice()
        {
            return _deviceProvider.GetDevice(_recorder);
        }
        
        /// <summary>
        /// The setting applies to the recorder and persists across sessions.
        /// </summary>
        public void SetMicrophoneSensitivity(float newValue)
        {
            _recorder.VoiceDetectionThreshold = newValue;
            
            PlayerPrefs.SetFloat(MICROPHONE_SENSITIVITY_PLAYER_PREF_KEY, newValue);
        }
    }
}
