using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Spawned with status particles; can lock world rotation and fade out instead of disappearing
    /// when the effect ends.
    /// </summary>
    public class StatusEffectParticles : MonoBehaviour
    {
        public bool DisableCharacterRotation { get; set; }
        [SerializeField] private bool fadeOutOnEnd = false;
        [SerializeField] private float destroyTime = 0;
        [SerializeField] private bool applyDestroyTimeToDuration = false;
        [SerializeField] private List<ParticleSystem> particleSystemsToFade;
        private Quaternion initialRotation;
        private void Awake()
        {
            // Captured when the object activates, which is after CreateParticles places it.
            initialRotation = transform.rotation;
        }
        private void Update()
        {
            if (DisableCharacterRotation)
            {
                transform.rotation = initialRotation;
            }
        }
        /// <summary>
        /// Destroys at once unless fadeOutOnEnd is set; otherwise stops looping and destroys after
        /// destroyTime.
        /// </summary>
        public void OnStatusEffectEnd()
        {
            if (fadeOutOnEnd == false)
            {
                Destroy(gameObject);
                return;
            }

            // A buffer sized to the largest live count, so one array serves every system.
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[0];
            if (applyDestroyTimeToDuration)
            {
                int maxParticle = 0;
                foreach (ParticleSystem particle in particleSystemsToFade)
                {
                    if (particle == null) continue;

                    if (particle.particleCount > maxParticle)
                    {
                        maxParticle = particle.particleCount;
                    }
                }
                particles = new ParticleSystem.Particle[maxParticle];
            }

            foreach (ParticleSystem particle in particleSystemsToFade)
            {
                if (particle == null) continue;

                ParticleSystem.MainModule particleMain = particle.main;
                particleMain.loop = false;
                if (applyDestroyTimeToDuration)
                {
                    int numParticlesAlive = particle.GetParticles(particles);
                    // Clearing and restarting is needed before the new duration is applied; the
                    // saved particles are written back after.
                    particle.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

                    //'duration' value does not count particles that have already been emitted
                    //So we need to edit all particles already emitted to have the same lifetime as new wanted lifetime
                    //Probably not going to effect performance too much. We only edit maximum amount of particle at time, and duration of 3-4 seconds is not that much
                    //Then after that we set duration

                    particleMain.duration = destroyTime;
                    for (int i = 0; i < particles.Length; i++)
                    {
                        if (particles[i].remainingLifetime > destroyTime)
                        {
                            particles[i].remainingLifetime = destroyTime;
                        }
                    }

                    particle.Play(false);
                    var emission = particle.emission;
                    // Emission is off so the restart only replays the saved particles, not new
                    // ones.
                    emission.enabled = false;

                    particle.SetParticles(particles, numParticlesAlive);
                }
            }


            StartCoroutine(FadeOutTimer());
        }
        private IEnumerator FadeOutTimer()
        {
            yield return new WaitForSeconds(destroyTime);

            Destroy(gameObject);
        }
    }
}
