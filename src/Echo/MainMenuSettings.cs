/*
 * Binds the microphone settings UI to the shared voice chat system. Awake fetches the system.
 * Start reads the local recorder and voice interactor from it and fills the device dropdown and
 * the sensitivity slider. The UI listeners then push user changes back through the voice
 * interactor. Each frame the test bar mirrors the recorder's current peak level.
 */
using System.Collections.Generic;
using Echo.Audio;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo
{
    public class MainMenuSettings : MonoBehaviour
    {
        [Header("Microphone Settings")]
        [SerializeField] private TMP_Dropdown deviceDropdown;
        [SerializeField] private Image microphoneTestBar;
        [SerializeField] private Slider microphoneSensitivitySlider;

        private VoiceChatSystem _voiceChatSystem;

        private Recorder _recorder;
        private VoiceInteractor _voiceInteractor;

        // Setup
        private void Awake()
        {
            _voiceChatSystem = EchoApp.GetSharedSystem<VoiceChatSystem>();
        }

        private void Start()
        {
            _recorder = _voiceChatSystem.LocalRecorder;
            _voiceInteractor = _voiceChatSystem.LocalVoiceInteractor;
            // The options must be filled before the current device is looked up in them by display
            // name.
            RefreshDropdownValues();
            SetCurrentDropdownValue();
            SetCurrentMicrophoneSensitivity();
        }

        private void OnEnable()
        {
            deviceDropdown.onValueChanged.AddListener(OnDeviceChanged);
            microphoneSensitivitySlider.onValueChanged.AddListener(OnMicrophoneSensitivityChanged);
        }

        // Updates
        private void Update()
        {
            // Image clamps fillAmount to 0..1, so peaks above 1 show as a full bar.
            microphoneTestBar.fillAmount = _recorder.LevelMeter.CurrentPeakAmp;
        }

        private void RefreshDropdownValues()
        {
            string[] deviceNames = _voiceChatSystem.GetDeviceDisplayNames();
            deviceDropdown.ClearOptions();
            deviceDropdown.AddOptions(new List<string>(deviceNames));
        }

        private void SetCurrentDropdownValue()
        {
            AudioDeviceInfo currentDevice = _voiceInteractor.GetCurrentDevice();
            // Matching is by display name, so the first option with an equal name wins. With no
            // match, the dropdown keeps its current selection.
            int optionIndex = deviceDropdown.options.FindIndex(option =>option.text == currentDevice.displayName);
            if (optionIndex == -1)
            {
                Debug.LogWarning($"Failed to find device {currentDevice.displayName} in dropdown options.");
                return;
            }
            // Setting the value without notify stops the restored device from firing
            // OnDeviceChanged and being applied again.
            deviceDropdown.SetValueWithoutNotify(optionIndex);
        }

        private void SetCurrentMicrophoneSensitivity()
        {
            float sensitivity = _recorder.VoiceDetectionThreshold;
            microphoneSensitivitySlider.SetValueWithoutNotify(sensitivity);
        }

        private void OnMicrophoneSensitivityChanged(float value)
        {
            _voiceInteractor.SetMicrophoneSensitivity(value);
        }

        private void OnDeviceChanged(int optionIndex)
        {
            // The option text is passed back as the device key, which works because the options
            // were built from the same display names.
            string deviceDisplayName = deviceDropdown.options[optionIndex].text;
            _voiceInteractor.SetAudioDevice(deviceDisplayName);
        }
    }
}
