using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A one-shot (or looping) world effect set up in the inspector: a prefab spawned at a point
    /// and a sound played there. Playing it returns a <see cref="VisualEffectInstance"/> holding
    /// what was spawned, so callers can scale, parent or stop it. Colouring by an
    /// <see cref="AppliedColor"/> or a status effect is done by the overloads in
    /// <see cref="VisualEffectUtilities"/>.
    /// </summary>
    [System.Serializable]
    public class VisualEffect
    {
        public GameObject prefab;

        /// <summary>
        /// Seconds after which the spawned prefab is destroyed; 0 leaves the lifetime to the prefab
        /// itself (for example AutoParticleDestroy) or to the caller (looping effects).
        /// </summary>
        public float destroyAfter = 0f;

        /// <summary>
        /// Offset from the play position, in world space.
        /// </summary>
        public Vector3 positionOffset;
        public Vector3 rotation;

        public List<RaltadexAudioClip> sounds = new List<RaltadexAudioClip>();
        public MixerGroup mixerGroup = MixerGroup.sfx;
        [Range(0, 1)]
        public float volume = 1f;
        public bool loopSound = false;
        public bool customAudioSettings = false;
        public AudioSourceSettings audioSettings = new AudioSourceSettings();

        public bool HasContent => prefab != null || (sounds != null && sounds.Count > 0);

        /// <summary>
        /// Plays the effect at the position. Spawned objects that can be owned are given the owner,
        /// which may be null.
        /// </summary>
        public VisualEffectInstance PlayEffect(Vector3 position, CharacterBase owner = null)
        {
            return Play(position, owner, Vector3.zero, Vector3.zero, null);
        }

        /// <summary>
        /// Plays the effect with an extra rotation (euler angles, added to the effect's own), an
        /// extra world offset and a tint. Black is the neutral tint: it keeps the prefab's own
        /// colours, as zero rotation and offset keep its own placement.
        /// </summary>
        public VisualEffectInstance PlayEffect(Vector3 position, CharacterBase owner, Vector3 rotation, Vector3 offset, Color color)
        {
            AppliedColor tint = color != Color.black ? new AppliedColor(color, true) : null;
            return Play(position, owner, rotation, offset, tint);
        }

        /// <summary>
        /// Plays the effect attached to a transform: the prefab is parented to it at the local
        /// offset and the sound follows it. Without a transform nothing plays.
        /// </summary>
        public VisualEffectInstance PlayEffectAtTransform(Transform target, Vector3 offset, CharacterBase owner = null)
        {
            if (target == null)
                return default;

            GameObject instance = null;
            if (prefab != null)
            {
                instance = Object.Instantiate(prefab, target);
                instance.transform.localPosition = offset + positionOffset;
                instance.transform.localRotation = prefab.transform.localRotation * Quaternion.Euler(rotation);
                OwnedObject.ApplyOwnerTo(owner, instance);
                if (destroyAfter > 0f)
                {
                    Object.Destroy(instance, destroyAfter);
                }
            }

            PooledAudioSource audioSource = null;
            if (sounds != null && sounds.Count > 0)
            {
                audioSource = SoundManager.PlayAudioAtTransform(sounds, target, offset + positionOffset, mixerGroup, volume,
                    loopSound, customAudioSettings ? audioSettings : null);
            }

            return new VisualEffectInstance(instance, audioSource);
        }

        /// <summary>
        /// Spawns the prefab and plays the sound. The colour, when not null, is given to every
        /// ColorApplier in the spawned prefab.
        /// </summary>
        public VisualEffectInstance Play(Vector3 position, CharacterBase owner, Vector3 extraRotation, Vector3 extraOffset, AppliedColor color)
        {
            Vector3 point = position + positionOffset + extraOffset;
            GameObject instance = null;

            if (prefab != null)
            {
                Quaternion spawnRotation = prefab.transform.rotation * Quaternion.Euler(rotation + extraRotation);
                instance = Object.Instantiate(prefab, point, spawnRotation);
                OwnedObject.ApplyOwnerTo(owner, instance);
                if (color != null)
                {
                    ColorApplier.Apply(color, instance);
                }
                if (destroyAfter > 0f)
                {
                    Object.Destroy(instance, destroyAfter);
                }
            }

            PooledAudioSource audioSource = null;
            if (sounds != null && sounds.Count > 0)
            {
                audioSource = SoundManager.PlayAudioAtPoint(sounds, point, mixerGroup, volume, loopSound,
                    customAudioSettings ? audioSettings : null);
            }

            return new VisualEffectInstance(instance, audioSource);
        }
    }
}
