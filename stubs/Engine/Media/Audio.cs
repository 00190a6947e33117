// Stand-in for UnityEngine.AudioSource and AudioClip (audio module): a play state that lasts the clip's length; no sound is made.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => samples / (float)frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("An audio clip needs samples, channels and a frequency above 0.");
            }

            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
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
