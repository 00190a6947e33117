using System.Collections.Generic;
using Photon.Voice.Unity;

namespace Echo.Audio
{
    /// <summary>
    /// A microphone entry. Its display name is the lookup key, and an empty name marks "not found".
    /// </summary>
    public struct AudioDeviceInfo
    {
        public readonly string displayName;
        public readonly Recorder.MicType type;
        public readonly Photon.Voice.DeviceInfo device;

        public AudioDeviceInfo(string displayName, Recorder.MicType type, Photon.Voice.DeviceInfo device)
        {
            this.displayName = displayName;
            this.type = type;
            this.device = device;
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(displayName);
        }
    }

    /// <summary>
    /// Lists microphones from both Unity and Photon sources, each led by a default entry.
    /// </summary>
    public class AudioDeviceProvider : VoiceComponent
    {
        public readonly List<AudioDeviceInfo> devices = new List<AudioDeviceInfo>();

        private Photon.Voice.IDeviceEnumerator _unityDevices;
        private Photon.Voice.IDeviceEnumerator _photonDevices;

        protected override void Awake()
        {
            base.Awake();
            
            _unityDevices = new AudioInEnumerator(Logger);
            _photonDevices = Photon.Voice.Platform.CreateAudioInEnumerator(Logger);
            RefreshDevices();
        }

        /// <summary>
        /// The first entry with a matching name wins. When none matches, it returns the default
        /// value, which fails IsValid.
        /// </summary>
        public AudioDeviceInfo GetDevice(string displayName)
        {
            foreach (var device in devices)
            {
                if (device.displayName == displayName)
                {
                    return device;
                }
            }

            return new AudioDeviceInfo();
        }

        /// <summary>
        /// The entry of the recorder's current microphone type and device, or the default value
        /// (failing IsValid) when it is not listed.
        /// </summary>
        public AudioDeviceInfo GetDevice(Recorder recorder)
        {
            foreach (var device in devices)
            {
                if (device.type == recorder.MicrophoneType && device.device.Equals(recorder.MicrophoneDevice))
                {
                    return device;
                }
            }

            return new AudioDeviceInfo();
        }

        public void RefreshDevices()
        {
            _unityDevices.Refresh();
            _photonDevices.Refresh();
            
            // Cleared after both refreshes, so the list is rebuilt completely each time.
            devices.Clear();

            devices.Add(new AudioDeviceInfo("[Unity] [Default]", Recorder.MicType.Unity, Photon.Voice.DeviceInfo.Default));
            foreach (var device in _unityDevices)
            {
                devices.Add(new AudioDeviceInfo($"[Unity] {device}", Recorder.MicType.Unity, device));
            }
            
            devices.Add(new AudioDeviceInfo("[Photon] [Default]", Recorder.MicType.Photon, Photon.Voice.DeviceInfo.Default));
            foreach (var device in _photonDevices)
            {
                devices.Add(new AudioDeviceInfo($"[Photon] {device}", Recorder.MicType.Photon, device));
            }
        }
    }
}
