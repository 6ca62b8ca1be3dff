/*
 * Spawns a random hit effect where something enters this object's trigger box. The effect's audio
 * volume can be scaled by the size of what entered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [RequireComponent(typeof(BoxCollider))]
    public class HitParticleVolume : MonoBehaviour
    {
        public bool volumeDependantOnMass = true;
        public float minVolume = 0.2f;
        public float colliderSizeMultiplier = 1;

        public List<GameObject> particleHits;
        private BoxCollider boxCollider;

        private void Start()
        {
            boxCollider = GetComponent<BoxCollider>();
        }
        private void OnTriggerEnter(Collider other)
        {
            // Takes the point on this box's bounds closest to the other object's pivot, so the
            // effect appears on the volume's surface and not at the intruder's centre.
            Vector3 closestBoundsPoint = boxCollider.ClosestPointOnBounds(other.transform.position);

            SpawnParticle(closestBoundsPoint, other);
        }

        private void OnTriggerExit(Collider other)
        {

        }

        private void SpawnParticle(Vector3 position, Collider other)
        {
            int count = particleHits.Count;

            // The int overload of Random.Range excludes the upper bound, so every index from 0 to
            // count - 1 can be picked.
            int rand = UnityEngine.Random.Range(0, count);

            GameObject particle = Instantiate(particleHits[rand]);
            particle.transform.position = position;

            // Volume scaling only applies when the spawned effect has a RaltadexAudioPlayer
            // somewhere in its hierarchy.
            if(volumeDependantOnMass)
            {
                Garrato.Audio.RaltadexAudioPlayer player = particle.GetComponentInChildren<Garrato.Audio.RaltadexAudioPlayer>();
                if(player != null)
                {
 
                    float finalVolume;

                    Rigidbody rb = other.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        // Mass is used directly as volume. Mass 5 clamps to 1, and mass 0.05 rises
                        // to minVolume, which is 0.2 by default.
                        finalVolume = Mathf.Clamp(rb.mass, minVolume, 1f);
                    }
                    else
                    {
                        // Without a Rigidbody, the diagonal of the collider's world bounds stands
                        // in for mass. A 1x1x1 box gives about 1.73, which clamps to 1 unless
                        // colliderSizeMultiplier shrinks it.
                        finalVolume = Mathf.Clamp(other.bounds.size.magnitude * colliderSizeMultiplier, minVolume, 1f);
                    }

                    player.volume = finalVolume;
                }
            }
        }
    }
}
