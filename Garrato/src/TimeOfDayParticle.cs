/*
 * Drives a particle system from the time of day and, optionally, the weather. Each frame it can
 * tint the particles with a sky color from WeatherManager. It also scales maxParticles by a curve
 * evaluated at TimeManager's time. Start must run first to record the authored maximum and to give
 * the renderer its own material copy.
 */
using UnityEngine;
using Garrato.Sky;


namespace Garrato
{
    public class TimeOfDayParticle : MonoBehaviour
    {
        public bool enablePercentageCurve = true;
        public AnimationCurve percentageCurve = new AnimationCurve
        {
            keys = new Keyframe[]
            {
                new Keyframe(0f, 1f), // 0% - 20%   Morning max
                new Keyframe(.20f, 1f), // 0% - 20%   Morning max

                new Keyframe(.25f, 0f), // 20% - 25%  Morning -> noon
                new Keyframe(.75f, 0f), // 25% - 75%  Midday min

                new Keyframe(.8f, 1f), // 75% - 80% Noon -> night
                new Keyframe(1f, 1f) // 80% - 100% Night max
            }
        };

        public ParticleSystem particles;

        public bool enableWeatherColor;
        public string weatherColorID;
        public bool changeSharedMaterial;

        private int maxParticles;

        private ParticleSystemRenderer particleRenderer;

        public void Start()
        {
            if (particles == null) return;
            // The authored maximum is kept, so each frame scales from the original value and not
            // from the value the previous frame wrote.
            maxParticles = particles.main.maxParticles;


            particleRenderer = GetComponent<ParticleSystemRenderer>();
            // The renderer gets a private copy of the material, so tinting sharedMaterial does not
            // recolor every other renderer that uses the same asset.
            particleRenderer.sharedMaterial = new Material(particleRenderer.sharedMaterial);
        }

        void Update()
        {
            if (particles == null) return;

            if(enableWeatherColor)
            {
                if(changeSharedMaterial)
                {
                    particleRenderer.sharedMaterial.color = WeatherManager.instance.GetSkyColor(weatherColorID);
                } else
                {
                    ParticleSystem.MainModule main = particles.main;
                    main.startColor = WeatherManager.instance.GetSkyColor(weatherColorID);
                }
            }
        

            if(enablePercentageCurve)
            {
                float time = TimeManager.Instance.GetTime();
                float particleRatio = percentageCurve.Evaluate(time);

                ParticleSystem.MainModule main = particles.main;
                // With the default curve, a time of 0.1 gives ratio 1 and the full count, while
                // 0.5 gives 0 and no particles.
                main.maxParticles = Mathf.RoundToInt(particleRatio * maxParticles);

                ParticleSystem.EmissionModule emission = particles.emission;
                // When rounding gives zero particles, emission is switched off entirely; any
                // positive count turns it back on.
                if (main.maxParticles <= 0)
                {
                    emission.enabled = false;
                }
                else
                {
                    emission.enabled = true;
                }
            }


        }
    }
}
