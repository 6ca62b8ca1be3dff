/*
 * Serializable bundle of per-projectile tuning, grouped under inspector headers: bounce,
 * destructable, deflect, character knockback, force and the assets used on destruction. Numeric
 * values are LeveledFloat and sounds are lists of RaltadexAudioClip.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class LeveledProjectileSettings
    {
        public LeveledFloat mass;
        public LeveledFloat speed;
        public LeveledFloat radius;
        [Tooltip("Used to correct final position on hit surface")]
        public bool enableSpawnFallback;

        [Header("Bounce")]
        public bool enableBounce;

        [Header("Destructable")]
        public bool enableDestructable;
        public List<RaltadexAudioClip> destructableSounds;

        [Header("Deflect")]
        public bool enableDeflect;
        /// <summary>
        /// These two start at -1, while lifetime and destructable health start at 1. Other
        /// LeveledFloat fields get no initializer here.
        /// </summary>
        public LeveledFloat deflectSpeed = new LeveledFloat(-1);
        public LeveledFloat deflectMass = new LeveledFloat(-1);
        public List<RaltadexAudioClip> deflectSounds;

        [Header("Character Knockback")]
        public LeveledFloat knockbackForce;

        [Header("Force")]
        public bool enableForce;
        public bool onlyApplyForceToHitObject;
        public LeveledFloat forceAmount;
        public LeveledFloat forceRange;
        public LeveledFloat forceOffset;

        [Header("Assets")]
        public GameObject onDestroyPrefab;
        public LeveledFloat lifetime = new LeveledFloat(1f);
        public bool destroyOnHit = true;
        public LeveledFloat destructableHealth = new LeveledFloat(1f);
        public List<RaltadexAudioClip> onDestroySounds;
    }
}
