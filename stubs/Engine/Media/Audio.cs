// Stand-in for UnityEngine.AudioSource and AudioClip (audio module): a play state that lasts the clip's length; no sound is made.

namespace UnityEngine
{
    /// <summary>An audio asset: its length in seconds.</summary>
    public sealed class AudioClip : Object
    {
        [SerializeField] private float m_Length;

        private AudioClip()
        {
        }

        internal float length => m_Length;
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_Volume = 1f;
        private bool _paused;
        private float _time;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public bool isPlaying { get; private set; }

        /// <summary>Starts the clip from its beginning, or resumes it where Pause left it.</summary>
        public void Play()
        {
            if (m_Clip == null)
            {
                return;
            }

            if (!_paused)
            {
                _time = 0f;
            }

            _paused = false;
            isPlaying = true;
        }

        public void Pause()
        {
            _paused |= isPlaying;
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = _paused = false;
            _time = 0f;
        }

        /// <summary>
        /// A non-null clip does nothing here, while Unity plays it once over the source's own clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
            }
        }

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }

            _time += Time.deltaTime;
            if (m_Clip == null || _time >= m_Clip.length && !m_Loop)
            {
                Stop();
            }
            else if (_time >= m_Clip.length)
            {
                _time %= m_Clip.length;
            }
        }

        private void OnDisable() => Stop();
    }
}
