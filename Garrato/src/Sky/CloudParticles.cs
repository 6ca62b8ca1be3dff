/*
 * Keeps a cloud particle system inside a box and ties its visibility to the clouds graphics
 * setting. Start registers for settings changes, and each change switches the whole GameObject on
 * or off. OnEnable finds or adds the ParticleSystem and sizes a particle buffer. If enableBounds
 * is set, it also starts a coroutine that kills particles outside the bounds every
 * updateBoundsDelay seconds. That coroutine and OnEnable share the buffer and the particle system
 * reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Sky
{
    public class CloudParticles : MonoBehaviour
    {
        /// <summary>
        /// In world simulation space, each pass of UpdateBounds overwrites the center with the
        /// object's position. Otherwise the stored center is compared directly with the particle
        /// positions.
        /// </summary>
        public Bounds bounds;
        public bool enableBounds = true;
        public float updateBoundsDelay = 0.1f;

        private ParticleSystem cloudParticleSystem;

        private ParticleSystemRenderer cloudParticleSystemRenderer;
        private ParticleSystem.Particle[] particles;

        private CloudType cloudType;

        private void Start()
        {
            GarratoSettings.AddToSettingsChange(OnSettingsChange, true);
        }

        private void OnDestroy()
        {
            GarratoSettings.RemoveFromSettingsChange(OnSettingsChange);
        }

        private void OnEnable()
        {
            GetOrAddParticleSystem();

            // The buffer is sized once, to maxParticles at enable time, so GetParticles fills at
            // most this many entries. A later change to maxParticles only takes effect after the
            // component is enabled again.
            particles = new ParticleSystem.Particle[cloudParticleSystem.main.maxParticles];

            if (enableBounds)
                StartCoroutine("UpdateBounds");
        }

        private void OnSettingsChange()
        {
            gameObject.SetActive(GarratoSettings.currentGraphicsSettings.clouds);
        }

        private void OnDrawGizmosSelected()
        {
            // In play mode the center may already be a world position written by UpdateBounds, so
            // it is drawn as is. In edit mode it is treated as an offset from the object.
            if (Application.isPlaying)
            {
                Gizmos.DrawWireCube(bounds.center, bounds.size);
            }
            else
            {
                Gizmos.DrawWireCube(bounds.center + transform.position, bounds.size);
            }
        }

        private void InitParticles(CloudType cloudType)
        {
            GetOrAddParticleSystem();
            // Copying the material means that setting the texture does not change the material
            // asset referenced by the CloudType.
            var mat = new Material(cloudType.material);
            mat.mainTexture = cloudType.texture;
            cloudParticleSystemRenderer.sharedMaterial = mat;

            this.cloudType = cloudType;
        }

        private void GetOrAddParticleSystem()
        {
            if (cloudParticleSystem == null)
            {
                cloudParticleSystem = GetComponent<ParticleSystem>();
            }

            if (cloudParticleSystem == null)
            {
                cloudParticleSystem = gameObject.AddComponent<ParticleSystem>();
            }

            cloudParticleSystemRenderer = GetComponent<ParticleSystemRenderer>();
        }

        private IEnumerator UpdateBounds()
        {
            while (true)
            {
                if (cloudParticleSystem != null)
                {
                    if (cloudParticleSystem.main.simulationSpace == ParticleSystemSimulationSpace.World)
                    {
                        bounds.center = transform.position;
                    }

                    int aliveParticles = cloudParticleSystem.GetParticles(particles);

                    for (int i = 0; i < aliveParticles; i++)
                    {
                        if (!bounds.Contains(particles[i].position))
                        {
                            // A negative remaining lifetime makes the system remove the particle
                            // on its next update. SetParticles below writes the change back for
                            // all alive particles read this pass.
                            particles[i].remainingLifetime = -1;
                        }
                    }

                    cloudParticleSystem.SetParticles(particles, aliveParticles);

                    yield return new WaitForSeconds(updateBoundsDelay);
                }
            }
        }
    }
}
