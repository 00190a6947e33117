using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    using ParticleCurve = ParticleSystem.MinMaxCurve;
    using ParticleModule = ParticleSystem.MainModule;
    
    /// <summary>
    /// Scales the start size and start lifetime of each particle system between their editor values
    /// times the setting's min and max.
    /// </summary>
    public class ParameterParticles : ParameterComponent<FloatInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private ParticleSystem[] _particleSystems;
        
        /// <summary>
        /// The edges of each range are captured once in Start from the editor values, so changes to
        /// those values made at runtime are not picked up.
        /// </summary>
        private ParticleCurve[] _minStartSizes;
        private ParticleCurve[] _maxStartSizes;
        
        private ParticleCurve[] _minStartLifeTimes;
        private ParticleCurve[] _maxStartLifeTimes;

        private bool _hasSetMinMaxValuesForParticleSystems;

        private void Start() 
        {
            SetMinMaxValuesForParticleSystems();
        }

        private void OnValidate()
        {
            if (Application.isPlaying && _hasSetMinMaxValuesForParticleSystems)
                UpdateParticles();
        }
        
        #region Overrides
        public override void OnChangeStateRequest() 
        {
            UpdateParticles();
        }

        public override void OnPause() 
        {
            PauseParticles();
        }

        public override void OnContinue() 
        {
            PlayParticles();
        }

        public override void OnStop() 
        {
            StopParticles();
        }
        #endregion

        /// <summary>
        /// For a constant start size of 2 and a setting range of 0..10, the stored edges are 0 and
        /// 20.
        /// </summary>
        private void SetMinMaxValuesForParticleSystems()
        {
            _minStartSizes = new ParticleCurve[_particleSystems.Length];
            _maxStartSizes = new ParticleCurve[_particleSystems.Length];
            _minStartLifeTimes = new ParticleCurve[_particleSystems.Length];
            _maxStartLifeTimes = new ParticleCurve[_particleSystems.Length];
                
            for (int i = 0; i < _particleSystems.Length; i++)
            {
                var module = _particleSystems[i].main;
                
                _minStartSizes[i] = CreateStartSize(module, Instance.minValue);
                _maxStartSizes[i] = CreateStartSize(module, Instance.maxValue);
                
                _minStartLifeTimes[i] = CreateStartLifeTime(module, Instance.minValue);
                _maxStartLifeTimes[i] = CreateStartLifeTime(module, Instance.maxValue);
            }

            _hasSetMinMaxValuesForParticleSystems = true;
        }

        private ParticleCurve CreateStartSize(ParticleModule module, float value)
        {
            switch (module.startSize.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    return new ParticleCurve(module.startSize.constant * value);
                case ParticleSystemCurveMode.TwoConstants:
                    float minStartSize = module.startSize.constantMin * value;
                    float maxStartSize = module.startSize.constantMax * value;
                    return new ParticleCurve(minStartSize, maxStartSize);
                default: 
                    // Only Constant and TwoConstants modes are supported; curve modes throw when
                    // the edges are captured.
                    throw new NotImplementedException();
            }
        }

        private ParticleCurve CreateStartLifeTime(ParticleModule module, float value)
        {
            switch (module.startLifetime.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    return new ParticleCurve(module.startLifetime.constant * value);
                case ParticleSystemCurveMode.TwoConstants:
                    float maxStartLifetime = module.startLifetime.constantMax * value;
                    return new ParticleCurve(module.startLifetime.constantMin * value, maxStartLifetime);
                
                default:
                    throw new NotImplementedException();
            }
        }
        
        /// <summary>
        /// Maps the setting value onto 0..1 across the setting's min and max and uses that as the
        /// interpolation factor, so the whole range changes the result.
        /// </summary>
        private void UpdateParticles()
        {
            float value = Mathf.InverseLerp(Instance.minValue, Instance.maxValue, Instance.currentValue);

            for (int i = 0; i < _particleSystems.Length; i++)
            {
                var module = _particleSystems[i].main;
                
                // The mode read here must still match the mode captured in Start, because the
                // stored curves only hold fields for that mode.
                module.startSize = LerpStartSize(module, _minStartSizes[i], _maxStartSizes[i], value);
                module.startLifetime = LerpStartLifeTime(module, _minStartLifeTimes[i], _maxStartLifeTimes[i], value);
            }
        }

        private ParticleCurve LerpStartSize(ParticleModule module, ParticleCurve min, ParticleCurve max, float percentage)
        {
            switch (module.startSize.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    float minStartSize = min.constant;
                    float maxStartSize = max.constant;
                    return new ParticleCurve(Mathf.Lerp(minStartSize, maxStartSize, percentage));
                
                case ParticleSystemCurveMode.TwoConstants:
                    float startSizeMin = Mathf.Lerp(min.constantMin, max.constantMin, percentage);
                    float startSizeMax = Mathf.Lerp(min.constantMax, max.constantMax, percentage);
                    return new ParticleCurve(startSizeMin, startSizeMax);
                
                default: 
                    throw new NotImplementedException();
            }
        }
        
        private ParticleCurve LerpStartLifeTime(ParticleModule module, ParticleCurve min, ParticleCurve max, float percentage)
        {
            switch (module.startLifetime.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    float minLifeTime = min.constant;
                    float maxLifeTime = max.constant;
                    return new ParticleCurve(Mathf.Lerp(minLifeTime, maxLifeTime, percentage));
                
                case ParticleSystemCurveMode.TwoConstants:
                    float lifetimeMin = Mathf.Lerp(min.constantMin, max.constantMin, percentage);
                    float lifetimeMax = Mathf.Lerp(min.constantMax, max.constantMax, percentage);
                    return new ParticleCurve(lifetimeMin, lifetimeMax);
                
                default: 
                    throw new NotImplementedException();
            }
        }

        private void StopParticles()
        {
            foreach (var psystem in _particleSystems)
            {
                // Stops a system that is playing or paused, and leaves one that is already stopped
                // as it is.
                if (psystem.isPlaying || psystem.isPaused)
                    psystem.Stop();
            }
        }

        private void PauseParticles()
        {
            foreach (var psystem in _particleSystems)
            {
                if (psystem.isPlaying)
                    psystem.Pause();
            }
        }

        private void PlayParticles()
        {
            foreach (var psystem in _particleSystems)
            {
                if (psystem.isStopped || psystem.isPaused)
                    psystem.Play();
            }
        }
    }
}
