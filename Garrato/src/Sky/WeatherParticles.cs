/*
 * Holds a weather's particle systems with their full emission rates. WeatherInstance moves the
 * object to the camera plus offset and scales each rate by a 0..1 transition value.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Garrato.Sky
{
    public class WeatherParticles : MonoBehaviour
    {
        #region VARIABLES
        public Vector3 offset;
        public List<WeatherSubParticle> particles;

        [Serializable]
        public class WeatherSubParticle
        {
            public ParticleSystem particle;
            public int particleNum;

            public void SetParticleTransition(float normalValue)
            {
                // The result is truncated: 0.5 with a particleNum of 25 gives 12 per second.
                SetParticleNum((int)(normalValue * particleNum));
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
    }
}
