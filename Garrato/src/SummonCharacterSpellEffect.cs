/*
 * Summons a character chosen from a named sub-spell's list at a location resolved by the base
 * class. This class fixes that location to a targeted distance, on the ground, in a straight
 * direction. While a location is aimed, an optional ghost marks the candidate spot. The NPC-side
 * spawn location instead comes from the owner's current AI target and is checked against the
 * pathfinding graph; GetAIValue uses the same check. ForceCast plays an optional start effect.
 * After spawnDelay it spawns the NPC and sets up its relationships, follow package, status
 * effects, kill timer, spawn effect, companion entry and core status effect. Level, effects and
 * multipliers come from the sub-spell's SummonCharacterSubSpellEffect.
 */
using System;
using Garrato;
using Garrato.AI;
using Garrato.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Garrato
{
    [System.Serializable]
    public class SummonCharacterSpellEffect : LocationSpellEffect
    {
        [SerializeField]
        protected string subspellName;
        [SerializeField]
        protected bool makeCompanion;
        [SerializeField]
        protected FollowPackage followPackage;
        [SerializeField]
        protected StatusEffectData coreStatusEffect;
        
        [Header("Lifetime")]
        [SerializeField]
        protected LeveledFloat lifetime;

        [Header("Positioning")]
        [SerializeField]
        protected float minTargetDistance;
        [SerializeField]
        protected float maxTargetDistance;
        [SerializeField]
        protected float groundDistance;

        [Header("AI")]
        [SerializeField]
        protected float aiSpawnDistance;
        [SerializeField]
        protected float aiMaxSpawnDistance;
        [SerializeField]
        protected float alValue;


        [SerializeField]
        protected GameObject ghostPrefab;

        [SerializeField]
        protected bool followOwner = true;
        [SerializeField]
        protected bool allyWithCaster = true;
        [SerializeField]
        protected float spawnDelay;

        [SerializeField]
        protected VisualEffect startSpawnEffect;
        
        [SerializeField]
        protected VisualEffect spawnEffect;
        [SerializeField]
        protected bool scaleEffectsByCharacterBounds;
        
        private GameObject ghost;

        /// <summary>
        /// Repeats the lookup on every access. Yields null when the named sub-spell or its summon
        /// effect is absent.
        /// </summary>
        private SummonCharacterSubSpellEffect SubSpell => spellInstance.GetSubSpell(subspellName)
            ?.GetFirstEffect<SummonCharacterSubSpellEffect>();
        protected override LocationMode LocationMode => LocationMode.TargetedDistance;
        protected override float SpawnDistance => 0;
        protected override float MinDistance => minTargetDistance;
        protected override float MaxDistance => maxTargetDistance;
        protected override bool SpawnOnGround => true;
        protected override float GroundDistance => groundDistance;
        protected override bool EnableScrolling => false;
        protected override bool ForceStraightDirection => true;

        /// <summary>
        /// When the summon counts as a companion, casting is refused once the owner's summon
        /// companion cap is reached.
        /// </summary>
        public override bool CanCastSpell()
        {
            if (makeCompanion && Owner.Relationships.IsCompanionTypeCapped(CompanionType.Summon))
                return false;
            return true;
        }

        /// <summary>
        /// Returns -1 to reject the spell for AI use, and the flat alValue when a caster exists, is
        /// under the cap, and has a valid spawn spot.
        /// </summary>
        public override float GetAIValue(float level, CharacterBase caster = null, IEffectable target = null)
        {
            if(caster == null)
                return -1;
            if (makeCompanion && caster.Relationships.IsCompanionTypeCapped(CompanionType.Summon))
                return -1;
            
            // Only feasibility matters here, so the computed position and direction are discarded.
            if (!GetNPCSpawnLocation(out _, out _, caster, target))
                return -1;
            
            return alValue;
        }

        protected override void OnLocationStateChange(bool enable)
        {
            if (ghostPrefab == null)
                return;
            
            if (!enable && ghost != null)
            {
                GameObject.Destroy(ghost);
            }
        }

        protected override void UpdateLocation(bool passes, Vector3 position, Vector3 direction)
        {
            if(ghostPrefab == null)
                return;
            
            if (passes)
            {
                if (ghost == null)
                    ghost = GameObject.Instantiate(ghostPrefab);
                
                ghost.transform.position = position;
                ghost.transform.rotation = Quaternion.LookRotation(direction);
            }
            else if (ghost != null)
            {
                GameObject.Destroy(ghost);
            }
        }

        protected override bool GetNPCSpawnLocation(Vector3 position, Vector3 direction, out Vector3 outPosition, out Vector3 outDirection)
        {
            // Uses an as cast, so this path expects the owner to be a NonPlayerCharacter with an
            // AI targeter.
            var caster = (Owner as NonPlayerCharacter);
            return GetNPCSpawnLocation(out outPosition, out outDirection, caster, caster.aiController.Targetter.CurrentTarget);
        }

        private bool GetNPCSpawnLocation(out Vector3 outPosition, out Vector3 outDirection, CharacterBase caster = null, IEffectable target = null)
        {
            outPosition = Vector3.zero;
            outDirection = Vector3.zero;

            // Only targets that are characters give a direction; any other target or none falls
            // back to a random direction.
            var trueTarget = target is CharacterBase cb ? cb : null;
            Vector3 targetDirection;
            if (trueTarget == null)
            {
                // Random Euler angles are used directly as a vector. For example, (90, 0, 270)
                // flattens and normalizes to about (0.32, 0, 0.95).
                targetDirection = UnityEngine.Random.rotationUniform.eulerAngles;
            }
            else
            {
                // If target and caster share the same x and z, the flattened vector is zero and
                // the spawn point lands on the caster.
                targetDirection = (trueTarget.transform.position - caster.transform.position);
            }
            
            targetDirection.y = 0;
            targetDirection = targetDirection.normalized;
            
            // For example, a caster at the origin facing (1, 0, 0) with aiSpawnDistance 5 gives
            // (5, 0, 0).
            var spawnPosition = caster.transform.position + targetDirection * aiSpawnDistance;
            
            var nearest = AstarPath.active.GetNearest(spawnPosition);
            // The nearest graph node must lie within aiMaxSpawnDistance minus aiSpawnDistance of
            // the spot. With 8 and 5, that allows 3 units; with max no greater than spawn, any gap
            // fails.
            if (Vector3.Distance(nearest.position, spawnPosition) >
                aiMaxSpawnDistance - aiSpawnDistance)
            {
                return false;
            }
            
            // Returns the computed spot itself, not the graph node's position.
            outPosition = spawnPosition;
            outDirection = targetDirection;
            return true;
        }

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            if (Owner == null || !GetSpawnLocation(position, direction, out position, out direction))
                return;
            
            // The character is chosen before the delay so the start effect can be scaled to it.
            var character = SubSpell.charactersToSpawn[Random.Range(0, SubSpell.charactersToSpawn.Count)];
            
            if (character == null)
                return;

            if (startSpawnEffect != null)
            {
                TryApplyScaling(startSpawnEffect.PlayEffect(position), character);
            }

            // The delayed call captures the resolved position and the chosen character, so the
            // spawn uses them rather than a later location.
            CoroutineManager.RunDelayingCoroutine(spawnDelay, () => SpawnAtLocation(position, character));
        }

        private void SpawnAtLocation(Vector3 position, CharacterData data)
        {
            // Checks the list again when the delayed call runs.
            if (SubSpell.charactersToSpawn.Count == 0)
                return;
            
            var spawned = NPCSpawningUtility.SpawnNPC(data, position, new LevelValue(SubSpell.characterLevel.GetValue(Level)));
            
            if (allyWithCaster)
            {
                spawned.Relationships.SetOverrider(Owner.Record);
                // Flip mode is set only for player owners; NPC owners get the overrider alone.
                if (Owner is PlayerCharacter)
                    spawned.Relationships.SetFlipMode(true);
            }

            if (followOwner)
            {
                // Prefers the sub-spell's custom package over this effect's own.
                // CreatePackageInstance gives each summon its own package.
                var followPackage = (SubSpell.customFollowPackage ?? this.followPackage).CreatePackageInstance();
                var contract = new FollowPackage.FollowPackageInstanceData();
                contract.followCharacter = Owner.Record.GetReference();
                contract.enable = true;
                // The minimum follow distance override applies only when it is positive and the
                // package is a FollowPackage.
                if (SubSpell.customMinFollowDistance > 0 && followPackage is FollowPackage)
                {
                    ((FollowPackage)followPackage).minDistance = SubSpell.customMinFollowDistance;
                }
                spawned.aiController.IdleStack.AddChild(followPackage, contract);
            }
            
            foreach(var effect in SubSpell.characterEffects)
                spawned.ApplyEffect(effect.GetLeveledStatusEffect(Level), Owner, isForeign:true);

            // A positive lifetime sets a kill timer scaled by the sub-spell's multiplier; 20 times
            // 1.5 gives 30. Zero or less leaves no timer.
            if (lifetime.GetValue(Level) > 0)
            {
                spawned.KillTimerController.SetKillTimer(lifetime.GetValue(Level) * SubSpell.lifetimeMultiplier.GetValue(Level));
            }

            if (spawnEffect != null)
            {
                // The spawn effect is scaled using the spawned character's own data.
                TryApplyScaling(spawnEffect.PlayEffect(spawned.transform.position), spawned.characterData);
            }
            
            if (makeCompanion)
            {
                // Registering the summon as a companion is what CanCastSpell and GetAIValue later
                // count against the cap.
                Owner.Relationships.AddCompanion(spawned.Record, CompanionType.Summon);
            }

            // The core effect is applied last, after every other piece of setup on the spawned
            // character.
            var coreEffect = new LeveledStatusEffect(coreStatusEffect, Level);
            spawned.ApplyEffect(coreEffect, Owner, isForeign: true);

        }

        private void TryApplyScaling(VisualEffectInstance instance, CharacterData characterData)
        {
            // Multiplies the effect's existing scale, and only when scaling is enabled and the
            // effect has a prefab.
            if (scaleEffectsByCharacterBounds && instance.prefab != null)
            {
                instance.prefab.transform.localScale *= GetScalingForCharacter(characterData);
            }
        }

        /// <summary>
        /// Scale equals ParticleRadius times (avatarScale.x plus half of avatarScale.z). Radius 0.5
        /// with scale (1, 1, 1) gives 0.75. The bounds are looked up on the rig FBX first, then on
        /// the character prefab, and the scale falls back to 1 when neither has them.
        /// </summary>
        private float GetScalingForCharacter(CharacterData characterData)
        {
            var avatarScale = characterData.Race.avatarScale.Get();
            var bounds = characterData.Race.bodySkin.Get().bodyType.rigBase.rigFBX.GetComponent<CharacterBoundsComponent>();
            if (bounds != null)
                return bounds.ParticleRadius * (avatarScale.x + (avatarScale.z / 2));
            
            bounds = characterData.Race.characterPrefab.Get().GetComponent<CharacterBoundsComponent>();
            if (bounds != null)
                return bounds.ParticleRadius * (avatarScale.x + (avatarScale.z / 2));

            return 1;
        }
    }
}
