using System;

namespace Echo
{
    /// <summary>
    /// A voice in the voice chat room, local or remote, with the player it belongs to. Speaking
    /// events fire on the edges that UpdateEvents finds.
    /// </summary>
    [Serializable]
    public abstract class Voice
    {
        public string name;
        public bool isGuide;
        public int playerId;

        public abstract bool IsSpeaking { get; }
        public abstract bool IsMine { get; }
        public abstract bool IsDisabled { get; }
        public abstract bool IsMuted { get; }

        public event Action StartedSpeaking;
        public event Action StoppedSpeaking;

        /// <summary>
        /// Must be called every frame to raise the speaking events.
        /// </summary>
        public abstract void UpdateEvents();

        public abstract void Disable(bool value);

        public abstract void Mute(bool value);

        protected void OnStartedSpeaking()
        {
            StartedSpeaking?.Invoke();
        }

        protected void OnStoppedSpeaking()
        {
            StoppedSpeaking?.Invoke();
        }
    }
}
