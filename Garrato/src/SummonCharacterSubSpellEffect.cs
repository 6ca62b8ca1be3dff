/*
 * Data holder for a summon sub-spell: the characters to choose from, their level, status effects,
 * an optional follow package and multipliers. SummonCharacterSpellEffect reads these through its
 * SubSpell lookup. It adds no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using Garrato;
using Garrato.AI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Garrato
{
    /// <summary>
    /// Sub spell settings describing which characters a summon spell spawns and how.
    /// </summary>
    [System.Serializable]
    public class SummonCharacterSubSpellEffect : SpellEffect
    {
        [SerializeField]
        public List<CharacterData> charactersToSpawn;
        [SerializeField]
        public LeveledInt characterLevel;
        [SerializeField]
        public List<LeveledLeveledStatusEffect> characterEffects;
        [SerializeField]
        public AIPackageAsset customFollowPackage;
        [SerializeField]
        public LeveledFloat maxSpawnedAtOnce = new LeveledFloat(1, 0);
        /// <summary>
        /// Multiplies the summoning effect's lifetime whenever that lifetime is positive.
        /// </summary>
        [SerializeField]
        public LeveledFloat lifetimeMultiplier = new LeveledFloat(1, 0);
        [SerializeField, Tooltip("Used if the follow package is of FollowPackage type")]
        public float customMinFollowDistance = -1;
    }
}
