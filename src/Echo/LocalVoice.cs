using Photon.Voice.Unity;
using System;

namespace Echo
{
    /// <summary>
    /// Wraps the local Photon Recorder; every state is read from it and every change written to it,
    /// so nothing here is cached except the last detection result.
    /// </summary>
    [Serializable]
    public class LocalVoice : Voice
    {
        public override bool IsSpeaking => _recorder.VoiceDetector.Detected;
        public override bool IsMine => true;
        public override bool IsDisabled => !_recorder.RecordingEnabled;
        public override bool IsMuted => !_recorder.TransmitEnabled;

        private readonly Recorder _recorder;

        private bool _wasVoiceDetected;

        public LocalVoice(Recorder recorder)
        {
            _recorder = recorder;
        }

        public override void UpdateEvents()
        {
            // Events fire only on an edge, so this must be called every frame or a short burst of
            // speech can be missed entirely.
            bool foundVoice = _recorder.VoiceDetector.Detected;

            // Call speaking event
            if (_wasVoiceDetected != foundVoice)
            {
                if (foundVoice)
                {
                    OnStartedSpeaking();
                }
                else
                {
                    OnStoppedSpeaking();
                }
            }

            _wasVoiceDetected = foundVoice;
        }

        public override void Disable(bool value)
        {
            _recorder.RecordingEnabled = !value;
        }

        public override void Mute(bool value)
        {
            _recorder.TransmitEnabled = !value;
        }

    }
}
