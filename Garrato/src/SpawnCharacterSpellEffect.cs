/*
 * On cast, picks one random CharacterData and spawns it as an NPC at the cast position, at the
 * level characterLevel gives for the spell's Level. Depending on its flags, it makes the NPC side
 * with the caster by setting the owner's record as relationship overrider with flip mode on. It
 * can also push a new FollowPackage targeting the owner onto the NPC's idle AI stack. Each
 * configured status effect is applied as a foreign effect from the owner. Nothing spawns without
 * an owner, with an empty list, or when the picked entry is null.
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
    /// Spell effect that spawns characters at a location upon casting.
    /// </summary>
    [System.Serializable]
    public class SpawnCharacterSpellEffect : SpellEffect
    {
        [SerializeField]
        protected List<CharacterData> charactersToSpawn;
        [SerializeField]
        protected LeveledInt characterLevel;
        [SerializeField]
        protected List<LeveledLeveledStatusEffect> characterEffects;
        [SerializeField]
        protected LeveledInt maxSpawnedAtOnce;
        [SerializeField]
        protected LeveledFloat lifetime;
        
        
        [SerializeField]
        protected bool allyWithCaster = true;


        [SerializeField]
        protected bool followOwner = true;
        [SerializeField]
        protected float followMinDistance = 3;
        [SerializeField]
        protected float followMaxDistance = 50;
        [SerializeField]
        protected float followRunDistance = 1;
        
        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            if (Owner != null)
                SpawnAtLocation(position);
        }

        private void SpawnAtLocation(Vector3 position)
        {
            if (charactersToSpawn.Count == 0)
                return;
            
            // Random.Range with int bounds excludes the maximum, so a list of 3 yields index 0, 1
            // or 2.
            var character = charactersToSpawn[Random.Range(0, charactersToSpawn.Count)];
            
            // A null entry cancels the spawn instead of retrying another pick.
            if (character == null)
                return;
            
            var spawned = NPCSpawningUtility.SpawnNPC(character, position, new LevelValue(characterLevel.GetValue(Level)));
            
            if (allyWithCaster)
            {
                spawned.Relationships.SetOverrider(Owner.Record);
                spawned.Relationships.SetFlipMode(true);
            }

            if (followOwner)
            {
                // A fresh package instance per spawn keeps each NPC's distance settings separate
                // from the others.
                var followPackage = ScriptableObject.CreateInstance<FollowPackage>();
                followPackage.minDistance = followMinDistance;
                followPackage.maxDistance = followMaxDistance;
                followPackage.runDistance = followRunDistance;

                var contract = new FollowPackage.FollowPackageInstanceData();
                // The follow target is stored as a reference to the owner's record, not the owner
                // object itself.
                contract.followCharacter = Owner.Record.GetReference();
                
                spawned.aiController.IdleStack.AddChild(followPackage, contract);
            }
            
            // Effects are applied with the owner as source and marked foreign, after the
            // relationships and AI are set up.
            foreach(var effect in characterEffects)
                spawned.ApplyEffect(effect.GetLeveledStatusEffect(Level), Owner, isForeign:true);
        }
    }
}
