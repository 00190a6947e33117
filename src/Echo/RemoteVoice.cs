using System;
using Photon.Voice.Unity;

namespace Echo
{
    /// <summary>
    /// Wraps the Speaker that plays another player's voice. Disabling or muting it silences the
    /// speaker on this client only; the state is kept here so a relinked speaker gets it too.
    /// </summary>
    [Serializable]
    public class RemoteVoice : Voice
    {
        public override bool IsSpeaking => _speaker != null && _speaker.enabled && _speaker.IsPlaying;
        public override bool IsMine => false;
        public override bool IsDisabled => _disabled;
        public override bool IsMuted => _muted;

        private Speaker _speaker;
        private bool _disabled;
        private bool _muted;
        private bool _wasSpeaking;

        public RemoteVoice(Speaker speaker)
        {
            SetSpeaker(speaker);
        }

        public void SetSpeaker(Speaker speaker)
        {
            _speaker = speaker;
            ApplyState();
        }

        public override void UpdateEvents()
        {
            bool speaking = IsSpeaking;
            if (_wasSpeaking != speaking)
            {
                if (speaking)
                {
                    OnStartedSpeaking();
                }
                else
                {
                    OnStoppedSpeaking();
                }
            }

            _wasSpeaking = speaking;
        }

        public override void Disable(bool value)
        {
            _disabled = value;
            ApplyState();
        }

        public override void Mute(bool value)
        {
            _muted = value;
            ApplyState();
        }

        private void ApplyState()
        {
            if (_speaker != null)
            {
                _speaker.enabled = !_disabled && !_muted;
            }
        }
    }
}
