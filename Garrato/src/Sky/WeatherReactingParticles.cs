/*
 * Scales the emission of scene particle systems by whether the current weather is allowed. A
 * non-empty whitelist admits only the listed weathers; otherwise a non-empty blacklist excludes
 * the listed ones; with both empty, the particles always run. Start records each system's base
 * rate and silences systems whose weather is disallowed. When the allowance changes, Update
 * follows the manager's transition progress while that value is below 1.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Garrato.Sky
{
    public class WeatherReactingParticles : MonoBehaviour
    {
        #region VARIABLES
        public List<WeatherSubParticle> particles;

        public List<Weather> whitelistWeathers;
        public List<Weather> blacklistWeathers;

        private bool particlesEnabled;
        private float transitionAmount;

        [Serializable]
        public class WeatherSubParticle
        {
            public ParticleSystem particle;
            private float initialNum;

            /// <summary>
            /// Must run before SetParticleTransition, because it captures the constant
            /// rate-over-time used as the full rate.
            /// </summary>
            public void Init()
            {
                var emission = particle.emission;
                initialNum = emission.rateOverTime.constant;
            }

            public void SetParticleTransition(float normalValue)
            {
                // The result is truncated to an int: 0.5 of a base rate of 25 gives 12.
                SetParticleNum((int)(normalValue * initialNum));
            }
            private void SetParticleNum(int num)
            {
                if (particle == null)
                {
                    return;
                }
                var emission = particle.emission;
                emission.rateOverTime = num;
            }
        }
        #endregion VARIABLES   

        #region FUNCTIONS
        private bool ParticlesEnabled()
        {
            if (whitelistWeathers.Count > 0)
            {
                // Only the current weather A is compared, so an incoming weather counts only after
                // it has been promoted.
                return whitelistWeathers.Contains(WeatherManager.instance.GetCurrentWeather()?.weatherData);
            }
            else if (blacklistWeathers.Count > 0)
            {
                return !blacklistWeathers.Contains(WeatherManager.instance.GetCurrentWeather()?.weatherData);
            }
            else
            {
                return true;
            }
        }
        #endregion FUNCTIONS

        #region MONOBEHAVIOUR FUNCTIONS
        private void Start()
        {
            foreach (var particle in particles)
            {
                particle.Init();
            }

            particlesEnabled = ParticlesEnabled();
            
            transitionAmount = 1;
            if (!particlesEnabled)
            {
                foreach (var particle in particles)
                {
                    particle.SetParticleTransition(0);
                }
            }
        }

        private void Update()
        {
            // Handle transition
            if (transitionAmount < 1)
            {
                // For example, a progress of 0.4 gives 40% of the base rate when allowed and 60%
                // when not.
                transitionAmount = WeatherManager.instance.WeatherTransTimeNormalized;
                foreach (var particle in particles)
                {
                    particle.SetParticleTransition (particlesEnabled ? transitionAmount : 1 - transitionAmount);
                }
            }

            // Handle enable disable with weather
            bool valid = ParticlesEnabled();
            // A change in allowance restarts tracking from the manager's current progress.
            if(valid != particlesEnabled)
            {
                particlesEnabled = valid;
                transitionAmount = WeatherManager.instance.WeatherTransTimeNormalized;
            }
        }
        #endregion MONOBEHAVIOUR FUNCTIONS
    }
}
