/*
 * Runs a timed area attack for an NPC. Init records the start time and halts navigation; each
 * Update then fires the beams, the start effect, the animation and the area trigger once their
 * delays pass, and signals completion after attackTime. The affected characters come from a sphere
 * query around the owner, narrowed by PassesFilter. That list is built once and shared by the
 * beams and the area trigger, so both hit the same set. GetCost runs the same query with the
 * character filters forced on and scales the cost by how many characters qualify.
 */
using System;
using System.Collections.Generic;
using Garrato.Animation;
using Garrato.Avatar;
using Garrato.AI;
using UnityEngine;
namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/AOE Attack")]
    public class AOEAttack : CharacterAttack
    {
        public float aoeDelay;
        public float attackTime;
        public AnimationClipSelection animation;
        public float animationFadeSpeed;

        public bool requireLineOfSight = true;
        public float effectRadius = 1;
        public float costMultiplier = 1;
        public List<CharacterData> characterDataFilter;
        public bool targetEnemies;
        public bool targetAllys;
        public bool onlyApplyAOEToFilters;
        public bool applyToSelf;
        public bool alwaysApplyToCompanionOwner;
        [Tooltip("Leave blank to trigger at transform")]
        public string aoeBone;
        public LeveledStatusEffect applyEffect;
        public float applyDamage;
        public DamageForm applyDamageForm;
        public float costMultiplierPerEntity;
        public VisualEffect onStartEffect;
        public float onStartEffectDelay;
        public VisualEffect onTriggerEffect;
        public VisualEffect onTargetTriggerEffect;
        public GameObject aoeEffect;
        public bool applyColorToAoeEffect;
        public GameObject beamPrefab;
        public float beamDelay;
        public float beamTime;

        /// <summary>
        /// Time.time when Init ran; every delay checked in Update is measured from it.
        /// </summary>
        private float startTime;
        private bool triggeredOnStartEffect;
        private bool triggeredBeam;
        private bool startedAnimation;
        private bool triggeredAOE;
        /// <summary>
        /// Built lazily by whichever of TriggerBeams or TriggerAOE runs first, then reused, so
        /// characters that enter the radius between the beams and the area trigger are not added.
        /// </summary>
        private List<CharacterBase> appliedCharacters = null;

        public override bool CanAutoCancelAttack()
        {
            return false;
        }

        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);
            startTime = Time.time;
            if (owner.Navigator != null)
            {
                owner.Navigator.IsStopped = true;
            }
        }

        public override void Update()
        {
            // Each delayed step uses a strict comparison plus a one-shot flag, so it fires on the
            // first frame after its delay elapses and only once; e.g. with beamDelay 0.5 the beams
            // appear on the first Update later than 0.5 s after Init.
            if (beamPrefab != null && startTime + beamDelay < Time.time && !triggeredBeam)
            {
                TriggerBeams();
                triggeredBeam = true;
            }
            if (!triggeredOnStartEffect && startTime + onStartEffectDelay < Time.time)
            {
                triggeredOnStartEffect = true;
                onStartEffect.PlayEffect(owner.transform.position, owner);
            }
            // The animation has no delay and starts on the first Update.
            if (!startedAnimation)
            {
                owner.animator.PlayOverridingAnimation(animation, animationFadeSpeed, false, null, null, null);
                startedAnimation = true;
            }
            if (startTime + aoeDelay < Time.time && !triggeredAOE)
            {
                TriggerAOE();
                triggeredAOE = true;
            }
            if (startTime + attackTime < Time.time)
            {
                OnAttackComplete();
            }
        }

        private void TriggerAOE()
        {
            // The area visual is spawned at the origin chosen by GetAOETransform, and is tinted
            // with the status effect's colour only when applyColorToAoeEffect is set.
            VisualEffectUtilities.SpawnAOEEffect(aoeEffect, GetAOETransform(owner).position, true, effectRadius, owner, applyColorToAoeEffect ? applyEffect.StatusEffect.Color : null);
            onTriggerEffect.PlayEffect(owner.transform.position, owner);
            if (appliedCharacters == null)
                appliedCharacters = GetAppliedCharacters(owner, onlyApplyAOEToFilters);
            foreach (var character in appliedCharacters)
            {
                if (applyEffect != null)
                    character.ApplyEffect(applyEffect, owner, StatusEffectVisibility.ShowEverywhere, true);
                // Damage is skipped at zero or below, so an effect-only attack leaves applyDamage
                // at 0.
                if (applyDamage > 0)
                    character.Stats.Damage(applyDamage, new DamageContext(character, owner, applyDamageForm));
                onTargetTriggerEffect.PlayEffect(character.transform.position, owner);
            }
        }

        private void TriggerBeams()
        {
            if (appliedCharacters == null)
                appliedCharacters = GetAppliedCharacters(owner, onlyApplyAOEToFilters);
            foreach (var character in appliedCharacters)
            {
                // Each beam is parented to its target and connected back to the owner, so it
                // follows both as they move.
                var beamCreation = MonoBehaviour.Instantiate(beamPrefab, character.transform);
                var beamPoint = beamCreation.GetComponent<BeamPoint>();
                beamPoint.ConnectTo(owner.transform);
                // With beamTime 0 or less no timer is attached, so nothing here destroys the beam.
                if (beamTime > 0)
                {
                    beamPoint.AttachTimer(beamTime, () => {
                        MonoBehaviour.Destroy(beamPoint.gameObject);
                    });
                }
            }
        }

        private Transform GetAOETransform(NonPlayerCharacter npc)
        {
            // A non-empty bone name makes that avatar bone the effect origin; otherwise the NPC's
            // root transform is used.
            if (aoeBone.Length > 0)
            {
                return npc.avatar.FindBone(aoeBone);
            }
            return npc.transform;
        }

        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            // Return cost independent of the target
            var appliedCount = GetAppliedCharacters(npc, true).Count;
            // An empty set returns -1 instead of a cost.
            if (appliedCount == 0)
            {
                return -1;
            }

            // Per-entity scaling applies only when costMultiplierPerEntity exceeds 1 with
            // applyToSelf set, or 0 without it; e.g. costMultiplier 2, costMultiplierPerEntity 0.5
            // and four characters give 2 × 4 × 0.5 = 4 without applyToSelf, but 2 × 1 = 2 with it.
            return costMultiplier * ((costMultiplierPerEntity > (applyToSelf ?  1 : 0)) ? appliedCount * costMultiplierPerEntity : 1);
        }
        
        private List<CharacterBase> GetAppliedCharacters(CharacterBase npc, bool applyCharacterFilter)
        {
            var appliedCharacters = new List<CharacterBase>();
            // The sphere is centred on the owner's transform, while PassesFilter re-checks the
            // radius from the AOE origin, so with a bone set a character must fall inside both
            // spheres.
            var characters = CharacterAIUtility.SphereHitAllCharacters(npc.transform.position, effectRadius);
            foreach (var character in characters)
                if (character.character != npc || applyToSelf)
                    if (PassesFilter(npc, character.character, applyCharacterFilter))
                        appliedCharacters.Add(character.character);
            return appliedCharacters;
        }
        
        private bool PassesFilter(CharacterBase npc, CharacterBase target, bool applyCharacterFilter)
        {
            // The radius is checked against the AOE origin first, so distant characters skip the
            // relationship and raycast work.
            if (Vector3.Distance(GetAOETransform(npc as NonPlayerCharacter).position, target.transform.position) > effectRadius)
                return false;
            // When this flag is on and a companion owner exists, the result is only whether the
            // target is that owner; the data, relationship and line-of-sight checks are bypassed.
            if (alwaysApplyToCompanionOwner && npc.Relationships.Overrider != null)
                return npc.Relationships.Overrider.SpawnedCharacter == target;
            if (applyCharacterFilter)
            {
                // An empty characterDataFilter admits any character data; otherwise the target
                // must match at least one entry via HasParentInChain.
                if (characterDataFilter.Count > 0)
                {
                    bool canTarget = false;
                    foreach (var dataFilter in characterDataFilter)
                        if (target.characterData.HasParentInChain(dataFilter))
                        {
                            canTarget = true;
                            break;
                        }
                    if (!canTarget)
                        return false;
                }
                float relation = npc.Relationships.CalculateRelationship(target);
                // With targetEnemies a relationship of -2 or lower is needed; without it any
                // negative relationship is rejected, so -1 is excluded either way.
                if (targetEnemies && relation > -2)
                    return false;
                if (!targetEnemies && relation < 0)
                    return false;
                // targetAllys adds a direct-ally requirement on top of the relationship test.
                if (targetAllys && !npc.Relationships.AreDirectAllies(target))
                    return false;
            }
            if (requireLineOfSight)
            {
                // Sight is traced from the npc argument's eyes, and only static layers can
                // block it.
                Vector3 dir = target.EyePosition - npc.EyePosition;
                if (Physics.Raycast(npc.EyePosition, dir, dir.magnitude, GarratoGame.GetStaticLayers()))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
