// Stand-in for UnityEngine.Video (video module): a player that keeps its source, clip, url and target texture and counts frames while it plays; nothing is decoded.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public sealed class VideoClip : Object
    {
        private VideoClip()
        {
        }

        /// <summary>Stand-in only: a clip of this length in seconds and frame rate.</summary>
        public VideoClip(string name, double length, double frameRate)
        {
            this.name = name;
            this.length = length;
            this.frameRate = frameRate;
        }

        public double length { get; }
        public double frameRate { get; }
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
    }

    /// <summary>A clip stops on its last frame at its end; a url (not read) plays on at 30 frames a second.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        [SerializeField] private VideoSource m_Source;
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url = "";
        [SerializeField] private RenderTexture m_TargetTexture;
        private double _time;

        public VideoSource source
        {
            get => m_Source;
            set => m_Source = value;
        }

        public VideoClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public string url
        {
            get => m_Url;
            set => m_Url = value;
        }

        public RenderTexture targetTexture
        {
            get => m_TargetTexture;
            set => m_TargetTexture = value;
        }

        public bool isPlaying { get; private set; }

        public long frame
        {
            get => (long)Math.Floor(_time * FrameRate);
            set => _time = value / FrameRate;
        }

        private bool HasClip => m_Source == VideoSource.VideoClip && m_Clip != null;
        private double FrameRate => HasClip ? m_Clip.frameRate : 30d;

        public void Play()
        {
            isPlaying = HasClip || m_Source == VideoSource.Url && !string.IsNullOrEmpty(m_Url);
        }

        public void Stop()
        {
            isPlaying = false;
            _time = 0d;
        }

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }

            _time += Time.deltaTime;
            if (HasClip && _time * m_Clip.frameRate >= m_Clip.frameCount)
            {
                _time = Math.Max(0d, m_Clip.frameCount - 1d) / m_Clip.frameRate;
                isPlaying = false;
            }
        }
    }
}
