// Stand-in for UnityEngine.ParticleSystem (particle module): its play state and the main module's start size and lifetime; no particles are made.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        TwoConstants = 3
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        [SerializeField] private MinMaxCurve m_StartSize = new MinMaxCurve(1f);
        private bool _playing;
        private bool _paused;

        public MainModule main => new MainModule(this);
        public bool isPlaying => _playing;
        public bool isPaused => _paused;
        public bool isStopped => !_playing && !_paused;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._playing = true;
                system._paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._paused |= system._playing;
                system._playing = false;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._playing = system._paused = false;
            }
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxCurve startLifetime
            {
                get => _system.m_StartLifetime;
                set => _system.m_StartLifetime = value;
            }

            public MinMaxCurve startSize
            {
                get => _system.m_StartSize;
                set => _system.m_StartSize = value;
            }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
            }

            public ParticleSystemCurveMode mode
            {
                get => m_Mode;
                set => m_Mode = value;
            }

            public float constant
            {
                get => m_ConstantMax;
                set => m_ConstantMax = value;
            }

            public float constantMin
            {
                get => m_ConstantMin;
                set => m_ConstantMin = value;
            }

            public float constantMax
            {
                get => m_ConstantMax;
                set => m_ConstantMax = value;
            }
        }
    }
}
