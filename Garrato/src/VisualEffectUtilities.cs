using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Helpers for spawning effects: coloured plays of a <see cref="VisualEffect"/> and area of
    /// effect visuals sized to their radius.
    /// </summary>
    public static class VisualEffectUtilities
    {
        /// <summary>
        /// Plays the effect tinted with the colour (null plays it untinted). Does nothing for a
        /// missing effect.
        /// </summary>
        public static VisualEffectInstance PlayEffect(this VisualEffect effect, Vector3 position, AppliedColor color)
        {
            if (effect == null)
                return default;
            return effect.Play(position, null, Vector3.zero, Vector3.zero, color);
        }

        /// <summary>
        /// Plays the effect tinted with the status effect's colour, when it has one enabled.
        /// </summary>
        public static VisualEffectInstance PlayEffect(this VisualEffect effect, Vector3 position, StatusEffectData statusEffect)
        {
            return PlayEffect(effect, position, statusEffect != null ? statusEffect.Color : null);
        }

        /// <summary>
        /// Spawns an area of effect visual at the position. With setScale, every AOEParticleComponent
        /// in it is grown to the radius. Ownership and colour are applied to the spawned object.
        /// Returns null when there is no prefab.
        /// </summary>
        public static GameObject SpawnAOEEffect(GameObject prefab, Vector3 position, bool setScale, float radius, CharacterBase owner, AppliedColor color)
        {
            if (prefab == null)
                return null;

            GameObject instance = Object.Instantiate(prefab, position, prefab.transform.rotation);

            if (setScale)
            {
                foreach (AOEParticleComponent aoe in instance.GetComponentsInChildren<AOEParticleComponent>())
                {
                    aoe.Apply(radius);
                }
            }

            OwnedObject.ApplyOwnerTo(owner, instance);
            ColorApplier.Apply(color, instance);
            return instance;
        }
    }
}
