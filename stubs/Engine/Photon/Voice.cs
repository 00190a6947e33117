// Stand-in for Photon Voice 2 (Photon.Voice, Photon.Voice.Unity): a voice client on the relay that tells the others who records, transmits and speaks; no audio.
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Voice
{
    /// <summary>Where Photon Voice logs; the project only hands it to the device enumerators.</summary>
    public interface ILogger
    {
    }

    public struct DeviceInfo
    {
        public static readonly DeviceInfo Default = new DeviceInfo("[Default]");
        private readonly string _name;

        private DeviceInfo(string name)
        {
            _name = name;
        }

        public override string ToString() => _name;
    }

    public interface IDeviceEnumerator : IEnumerable<DeviceInfo>, IDisposable
    {
        void Refresh();
    }

    /// <summary>Lists the audio inputs of this machine: the stand-in has none.</summary>
    public abstract class DeviceEnumeratorBase : IDeviceEnumerator
    {
        private readonly List<DeviceInfo> _devices = new List<DeviceInfo>();

        protected DeviceEnumeratorBase(ILogger logger)
        {
        }

        public virtual void Refresh()
        {
            _devices.Clear();
        }

        public IEnumerator<DeviceInfo> GetEnumerator() => _devices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    internal sealed class AudioInPlatformEnumerator : DeviceEnumeratorBase
    {
        public AudioInPlatformEnumerator(ILogger logger) : base(logger)
        {
        }
    }

    public static class Platform
    {
        public static IDeviceEnumerator CreateAudioInEnumerator(ILogger logger) => new AudioInPlatformEnumerator(logger);
    }

    public static class AudioUtil
    {
        public class LevelMeter
        {
            public float CurrentPeakAmp { get; internal set; }
        }

        public class VoiceDetector
        {
            public bool Detected { get; internal set; }
        }
    }

    /// <summary>The voice client's connection: a LoadBalancingClient of its own application on the relay.</summary>
    public class LoadBalancingTransport : LoadBalancingClient
    {
        public LoadBalancingTransport()
        {
            AppName = "voice";
        }
    }
}

namespace Photon.Voice.Unity
{
    public class VoiceLogger : Photon.Voice.ILogger
    {
    }

    public class VoiceComponent : MonoBehaviour
    {
        private VoiceLogger _logger;

        public VoiceLogger Logger => _logger ??= new VoiceLogger();

        protected virtual void Awake()
        {
        }
    }

    /// <summary>Unity's microphones (UnityEngine.Microphone.devices): none on this machine.</summary>
    public class AudioInEnumerator : DeviceEnumeratorBase
    {
        public AudioInEnumerator(Photon.Voice.ILogger logger) : base(logger)
        {
        }
    }

    public class Recorder : VoiceComponent
    {
        public enum MicType
        {
            Unity,
            Photon
        }

        [SerializeField] private bool transmitEnabled = true;
        [SerializeField] private bool recordingEnabled;
        [SerializeField] private float voiceDetectionThreshold = 0.01f;
        [SerializeField] private MicType microphoneType;
        private readonly AudioUtil.LevelMeter _levelMeter = new AudioUtil.LevelMeter();
        private readonly AudioUtil.VoiceDetector _voiceDetector = new AudioUtil.VoiceDetector();
        private float _inputLevel;

        public bool TransmitEnabled
        {
            get => transmitEnabled;
            set => transmitEnabled = value;
        }

        public bool RecordingEnabled
        {
            get => recordingEnabled;
            set
            {
                recordingEnabled = value;
                Measure();
            }
        }

        public float VoiceDetectionThreshold
        {
            get => voiceDetectionThreshold;
            set
            {
                voiceDetectionThreshold = value;
                Measure();
            }
        }

        public MicType MicrophoneType
        {
            get => microphoneType;
            set => microphoneType = value;
        }

        public DeviceInfo MicrophoneDevice { get; set; } = DeviceInfo.Default;

        public AudioUtil.LevelMeter LevelMeter
        {
            get
            {
                Measure();
                return _levelMeter;
            }
        }

        public AudioUtil.VoiceDetector VoiceDetector
        {
            get
            {
                Measure();
                return _voiceDetector;
            }
        }

        /// <summary>True while a voice goes out: recording, transmitting and (with detection on) speech detected.</summary>
        internal bool IsCurrentlyTransmitting => recordingEnabled && transmitEnabled && VoiceDetector.Detected;

        /// <summary>Stand-in only: the microphone hears speech (a level of 0.5) or silence.</summary>
        public void SimulateSpeaking(bool speaking)
        {
            _inputLevel = speaking ? 0.5f : 0f;
            Measure();
        }

        private void Update() => Measure();

        /// <summary>
        /// Detection always gates sending here, because there is no switch like Photon Voice's
        /// Recorder.VoiceDetection that turns it off. So silence never counts as transmitting.
        /// </summary>
        private void Measure()
        {
            float level = recordingEnabled ? _inputLevel : 0f;
            _levelMeter.CurrentPeakAmp = level;
            _voiceDetector.Detected = recordingEnabled && level > voiceDetectionThreshold;
        }
    }

    public class RemoteVoiceLink
    {
        internal RemoteVoiceLink(int playerId)
        {
            PlayerId = playerId;
        }

        public int PlayerId { get; }

        public override string ToString() => $"Remote voice of player {PlayerId}";
    }

    public class Speaker : VoiceComponent
    {
        internal bool remoteTransmitting;

        public RemoteVoiceLink RemoteVoice { get; internal set; }
        internal bool IsLinked { get; set; }

        /// <summary>True while the linked remote voice sends (the remote records, transmits and speaks).</summary>
        public bool IsPlaying => IsLinked && remoteTransmitting;
    }

    /// <summary>Joins a voice room on the relay; tells the others its recorder's state and links a Speaker for each remote voice.</summary>
    public class VoiceConnection : MonoBehaviour
    {
        private const byte VoiceStateEvent = 201;
        [SerializeField] private Recorder primaryRecorder;
        private readonly Dictionary<int, Speaker> _speakers = new Dictionary<int, Speaker>();
        private LoadBalancingTransport _client;
        private string _sentState;

        public event Action<Speaker> SpeakerLinked;

        public LoadBalancingTransport Client
        {
            get
            {
                if (_client == null)
                {
                    _client = new LoadBalancingTransport { playerLeftHook = p => RemoveSpeaker(p.ActorNumber), leftRoomHook = RemoveSpeakers };
                    _client.EventReceived += OnEvent;
                }

                return _client;
            }
        }

        private Recorder PrimaryRecorder => primaryRecorder != null ? primaryRecorder : primaryRecorder = GetComponentInChildren<Recorder>(true);

        public bool ConnectUsingSettings() => Client.ConnectToMasterServer();

        private void Update()
        {
            if (!Client.InRoom)
            {
                _sentState = null;
                return;
            }

            Recorder recorder = PrimaryRecorder;
            bool recording = recorder != null && recorder.RecordingEnabled;
            bool transmitting = recorder != null && recorder.IsCurrentlyTransmitting;
            string state = $"{recording} {transmitting}";
            if (state != _sentState)
            {
                _sentState = state;
                Client.RaiseEvent(VoiceStateEvent, new object[] { recording, transmitting }, ReceiverGroup.Others, null,
                    EventCaching.AddToRoomCache, "voice " + Client.LocalPlayer.ActorNumber);
            }
        }

        private void OnDestroy()
        {
            _client?.Disconnect();
        }

        private void OnEvent(EventData data)
        {
            if (data.Code != VoiceStateEvent)
            {
                return;
            }

            var state = (object[])data.CustomData;
            bool recording = (bool)state[0];
            if (!_speakers.TryGetValue(data.Sender, out Speaker speaker))
            {
                if (!recording)
                {
                    return;
                }

                var speakerObject = new GameObject($"Speaker {data.Sender}");
                speakerObject.transform.SetParent(transform, false);
                speaker = speakerObject.AddComponent<Speaker>();
                speaker.RemoteVoice = new RemoteVoiceLink(data.Sender);
                _speakers[data.Sender] = speaker;
            }

            speaker.remoteTransmitting = (bool)state[1];
            if (recording != speaker.IsLinked)
            {
                speaker.IsLinked = recording;
                if (recording)
                {
                    SpeakerLinked?.Invoke(speaker);
                }
            }
        }

        private void RemoveSpeaker(int playerId)
        {
            if (_speakers.TryGetValue(playerId, out Speaker speaker))
            {
                _speakers.Remove(playerId);
                speaker.IsLinked = false;
                if (speaker != null)
                {
                    Destroy(speaker.gameObject);
                }
            }
        }

        private void RemoveSpeakers()
        {
            foreach (int playerId in new List<int>(_speakers.Keys))
            {
                RemoveSpeaker(playerId);
            }
        }
    }

    public class UnityVoiceClient : VoiceConnection
    {
    }
}
