/*
 * A melee attack asset for non-player characters. Each frame, Update moves the owner into range
 * through its navigator and turns it toward the target. After attackDelay it plays a custom
 * animation and fires timed visual, sound and damage events, optionally chaining follow-up strikes
 * from additionalAttacks, and completes once attackDelay plus attackTime has passed. Damage comes
 * from a sphere cast around a bone that picks one hostile body part, then applies damage, effects,
 * a random stun and sounds. GetCost scores the attack from distance and navigation, returning -1
 * when it cannot be used. Init must run before Update because it caches aiScale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrato.Avatar;
using Garrato.AI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using static Garrato.AI.CharacterAIUtility;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/SimpleDamageAttack")]
    public class SimpleDamageAttack : CharacterAttack
    {
        /// <summary>
        /// A follow-up strike. Its attackDelay is counted from the frame the previous strike's
        /// damage check ran, and its other delays are counted from that new start.
        /// </summary>
        [Serializable]
        public class AdditionalAttack
        {
            public float attackDelay;
            public float damageDelay;
            public string differentBoneAttachment;
            public float attackVisualDelay;
            public float attackSoundDelay;
        }

        /// <summary>
        /// Seconds from the first in-range frame until the animation starts. The same time is also
        /// the base that the first strike's visual, sound and damage delays are added to.
        /// </summary>
        public float attackDelay;
        /// <summary>
        /// Seconds after the strike's base time before the sphere damage check runs for the main
        /// strike.
        /// </summary>
        public float damageDelay;
        /// <summary>
        /// Total attack length counted after attackDelay, whatever additional strikes are still
        /// queued; for example, attackDelay 0.5 and attackTime 1.2 complete 1.7 s after start.
        /// </summary>
        public float attackTime;
        public float rotateSpeed;
        /// <summary>
        /// Range limits that Update and MoveToTarget multiply by aiScale, while GetCost compares
        /// them unscaled.
        /// </summary>
        [FormerlySerializedAs("damageDistance")] public float targetDistance;
        public float minTargetDistance;
        public bool allowAttackWhileTooClose;
        public bool allowMovementWhileAttacking;
        public float minTargetDistanceWhenAttacking;
        /// <summary>
        /// Bone name used as the damage sphere centre unless the current additional strike names
        /// its own bone.
        /// </summary>
        public string sphereBone;
        public float sphereRadius;
        public bool allowBlock = true;
        public bool usePathing;
        public bool allowParry;
        public bool enableLookat;
        public float lookAtDistance = 10;
        public bool enableLeap;
        public float damageMultiplier;
        /// <summary>
        /// Compared against UnityEngine.Random.value, so 0.25 stuns on about a quarter of hits.
        /// </summary>
        [Range(0, 1)] public float stunChance;
        public float knockbackStrength;
        public float knockbackHeight;
        public List<LeveledLeveledStatusEffect> applyEffectsOnTarget;
        public AnimationClipSelection customAnimation;
        public float customAnimationFade = 0.1f;
        public float attackVisualDelay;
        public AIVisual attackVisual;
        public float attackSoundDelay;
        public List<RaltadexAudioClip> attackSounds;
        public List<RaltadexAudioClip> onDamageSounds;
        public List<RaltadexAudioClip> onMissSounds;
        public bool friendlyFire;
        public bool disablePhysicsWhileAttacking;
        /// <summary>
        /// Base factor in GetCost; the result scales linearly with it.
        /// </summary>
        public float costMultiplier = 1;
        public float multiplyCostWhileTooClose = 1;
        public float multiplyCostWhileTooFar = 1;
        /// <summary>
        /// Minimum seconds between pursue voice lines while the attack has not started.
        /// </summary>
        public float pursueVoiceDelay = 8;
        public List<AdditionalAttack> additionalAttacks;

        /// <summary>
        /// Set on the first frame the owner is in range and facing work begins; later frames run
        /// the timed strike sequence.
        /// </summary>
        private bool hasStartedAttack;
        private float startTime;
        /// <summary>
        /// Base time that per-strike delays are added to; it moves forward each time an additional
        /// strike begins.
        /// </summary>
        private float nextAttackTime;
        private bool hasAttacked;
        private bool hasDamaged;
        private bool hasSpawnedPrefab;
        private bool playedSounds;
        private bool spawnedPrefab;
        /// <summary>
        /// -1 selects the main strike's delays and bone; 0 and up index additionalAttacks.
        /// </summary>
        private int currentAdditionalAttack = -1;
        /// <summary>
        /// Race scale cached in Init so distance checks grow with larger characters.
        /// </summary>
        private float aiScale;
        private bool hasDisabledPhysics;
        private float pursueVoiceTime;
        
        [Header("Melee Hang Back")]
        public HangBackState hangBackModule = new HangBackState();
        
        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);
            owner.DisableHeadLookat();
            aiScale = owner.characterData.Race.aiScale.Get();
        }

        public override void Update()
        {
            // A dead owner ends the attack immediately so cleanup in OnAttackComplete still runs.
            if (!owner.Alive)
            {
                OnAttackComplete();
                return;
            }

            // pursueVoiceTime starts at 0, so the first pursue line plays once Time.time passes
            // pursueVoiceDelay.
            if (!hasStartedAttack && pursueVoiceTime + pursueVoiceDelay < Time.time)
            {
                pursueVoiceTime = Time.time;
                owner.Voice.PlayVoice(CharacterVoices.CharacterVoice.pursue);
            }
            
            float distance = Vector3.Distance(targetCharacter.transform.position, owner.transform.position);

            // With targetDistance 2 and aiScale 1.5, the owner counts as too far beyond 3 units.
            bool tooFar = distance > targetDistance * aiScale;
            
            bool tooClose = distance < minTargetDistance * aiScale;

            // Head lookat also drops while stunned or beyond lookAtDistance, which is not scaled.
            if (enableLookat && targetCharacter != null && distance < lookAtDistance && !owner.IsStunned)
                owner.SetHeadLookat(CharacterAvatar.LookAtMode.head, targetCharacter.EyePosition);
            else
                owner.DisableHeadLookat();

            // When the hang-back module reports it is handling this frame, no movement or attack
            // logic runs.
            if (hangBackModule.Update(owner, targetCharacter))
                return;
            
            // Before the attack starts, or during it when movement is allowed, an out-of-range
            // owner paths closer.
            if (tooFar && (!hasStartedAttack || allowMovementWhileAttacking) && owner.Navigator != null)
            {
                MoveToTarget();
                // Only an already started attack with movement allowed continues to the strike
                // logic this frame.
                if (!hasStartedAttack || !allowMovementWhileAttacking)
                    return;
            }

            // Too close also calls MoveToTarget, which offsets the destination away from the
            // target; the strike proceeds only if allowAttackWhileTooClose.
            if (tooClose && owner.Navigator != null)
            {
                MoveToTarget();
                if (!allowAttackWhileTooClose)
                    return;
            }
            else if (owner.Navigator != null && !allowMovementWhileAttacking)
            {
                // Without movement during attacks, the navigator is halted so the owner plants
                // while striking.
                owner.Navigator.IsStopped = true;
            }

            TurnTowardsTarget(owner, targetCharacter.transform.position, rotateSpeed);

            // First qualifying frame only records timing; the animation waits for attackDelay to
            // elapse.
            if (!hasStartedAttack)
            {
                hasStartedAttack = true;
                startTime = Time.time;
                nextAttackTime = Time.time + attackDelay;
            }
            else if (startTime + attackDelay < Time.time)
            {
                if (!hasAttacked)
                {
                    // hasDamaged is reset here so the first strike's damage check can run.
                    owner.animator.PlayOverridingAnimation(customAnimation, customAnimationFade, false, null, null, customAnimation.GetMask(owner.avatar));
                    hasAttacked = true;
                    hasDamaged = false;

                    if (disablePhysicsWhileAttacking)
                    {
                        hasDisabledPhysics = true;
                        if (owner.Navigator != null)
                            owner.Navigator.DisablePhysics();
                    }
                }
                else
                {
                    // Delays come from the main strike or from the current additional strike, each
                    // measured from nextAttackTime.
                    float visialDelay = currentAdditionalAttack == -1
                        ? attackVisualDelay
                        : additionalAttacks[currentAdditionalAttack].attackVisualDelay;

                    float soundDelay = currentAdditionalAttack == -1
                        ? attackSoundDelay
                        : additionalAttacks[currentAdditionalAttack].attackSoundDelay;
                    
                    float attackDelay = currentAdditionalAttack == -1
                        ? damageDelay
                        : additionalAttacks[currentAdditionalAttack].damageDelay;
                    
                    // spawnedPrefab and playedSounds keep each event to one firing per strike.
                    if (nextAttackTime + visialDelay < Time.time && !spawnedPrefab)
                    {
                        spawnedPrefab = true;

                        SpawnVisual(owner, attackVisual);
                    }

                    if (nextAttackTime + soundDelay < Time.time && !playedSounds)
                    {
                        playedSounds = true;
                        SoundManager.PlayAudioAtPoint(attackSounds, owner.transform.position);
                        owner.Voice.PlayVoice(CharacterVoices.CharacterVoice.attack);
                    }
                        
                    // Damage is tested once per strike; if more additional strikes remain, the
                    // index advances and the per-strike flags reset for the next one.
                    if (nextAttackTime + attackDelay < Time.time && !hasDamaged)
                    {
                        TryDamageSphere();
                        hasDamaged = true;

                        if (currentAdditionalAttack + 1 != additionalAttacks.Count)
                        {
                            currentAdditionalAttack++;

                            nextAttackTime = Time.time + additionalAttacks[currentAdditionalAttack].attackDelay;
                            spawnedPrefab = false;
                            playedSounds = false;
                            hasDamaged = false;
                        }
                    }
                    
                    // this.attackDelay is needed because the local attackDelay above shadows the
                    // field with the damage delay.
                    if (startTime + this.attackDelay + attackTime < Time.time)
                    {
                        OnAttackComplete();
                    }
                }
            }
        }

        /// <summary>
        /// For example, a sampled hit.distance of 4 with damageMultiplier 2 and no extra factors
        /// gives 4 / 2 * 1 = 2. A hit.distance of 0.5 is raised to 1, giving 0.5.
        /// </summary>
        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {

            if (target == null || npc == null)
                return -1;
            
            Vector3 targetPosition = target.Transform.position;

            float distance = Vector3.Distance(target.transform.position, npc.transform.position);
            
            // Without navigation, the only test is the unscaled range, and damageMultiplier is
            // returned as the cost.
            if (npc.Navigator == null || !npc.Navigator.CanNavigate)
            {
                if (distance > targetDistance)
                    return -1;
                return damageMultiplier;
            }
            
            NavigatorHit hit = null;

            // Non-leaping attacks need a navigable path or position within the min and max
            // distance of the target, otherwise -1.
            if (!enableLeap && npc.Navigator != null)
            {
                if (this.usePathing)
                {
                    if(!npc.Navigator.SamplePath(targetPosition, minTargetDistance, targetDistance, out hit))
                        return -1;
                }
                else
                {
                    if(!npc.Navigator.SamplePosition(targetPosition, minTargetDistance, targetDistance, out hit))
                        return -1;
                }
            }
            
            // Leaping skips navigation and requires the current distance to lie strictly between
            // the limits; hit.distance is the gap to targetDistance.
            if (enableLeap && npc.Navigator != null)
            {
                if (distance > this.minTargetDistance && distance < this.targetDistance)
                {
                    hit = new NavigatorHit();
                    hit.position = targetPosition;
                    hit.distance = Mathf.Abs(distance - targetDistance);
                }
                else
                    return -1;
            }
            
            float costMulti = costMultiplier;

            float distanceToAttackPosition = Vector3.Distance(target.transform.position, hit.position);
            
            // An attack position farther from the target than the NPC already is makes the attack
            // ten times costlier.
            if (distance < distanceToAttackPosition)
            {
                costMulti *= 10;
            }
            
            if (distance < minTargetDistance)
            {
                costMulti *= multiplyCostWhileTooClose;
            }

            // Returning early keeps a zero damageMultiplier out of the division below.
            if (damageMultiplier * costMulti == 0)
                return 0;

            return Mathf.Max(hit.distance, 1) / damageMultiplier * costMulti;
        }

        /// <summary>
        /// Builds the damage sphere at the chosen bone and hands all overlaps to TryDamage.
        /// </summary>
        private void TryDamageSphere()
        {
            string bone = this.sphereBone;

            if (currentAdditionalAttack != -1)
            {
                if (!string.IsNullOrEmpty(additionalAttacks[currentAdditionalAttack].differentBoneAttachment))
                {
                    bone = additionalAttacks[currentAdditionalAttack].differentBoneAttachment;
                }
            }
            
            Transform sphereBone = owner.avatar.FindBone(bone);

            // A missing bone logs an error and falls back to the owner's root position so the
            // strike still resolves.
            if (sphereBone == null)
            {
                Debug.LogError("Could not find bone '" + this.sphereBone + "' for attack " + this.name);
                sphereBone = owner.transform;
            }
            
            Vector3 sphere = sphereBone.position;

            float scale = owner.characterData.Race.aiScale.Get();
            DebugExtension.DebugWireSphere(sphere, sphereRadius * scale, duration: 1f, true);

            // A cast of 0.01 units along a fixed axis works as an overlap test that still returns
            // RaycastHit data such as points.
            RaycastHit[] hits = Physics.SphereCastAll(sphere, (sphereRadius * scale), Vector3.forward, 0.01f,
                GarratoGame.DamagableLayers());
            
            TryDamage(hits);
        }

        /// <summary>
        /// Picks one target among the hits, preferring the smallest hit distance, and plays miss
        /// sounds when none qualifies. A stored distance of 0 also means nothing is chosen yet, so
        /// a zero-distance hit can be replaced by a later one.
        /// </summary>
        private void TryDamage(RaycastHit[] hits)
        {
            float shortestDistance = 0;
            CharacterBodyPart target = null;
            Vector3 hitLocation = Vector3.zero;
            
            foreach (RaycastHit hit in hits)
            {
                CharacterBodyPart bodyPart = hit.collider.gameObject.GetComponent<CharacterBodyPart>();
                
                if (bodyPart == null)
                    continue;
                
                // Body parts without a resolved character, and the owner's own parts, are skipped.
                if (bodyPart.Avatar.TryGetCharacter() == null)
                    continue;

                if (bodyPart.Avatar.TryGetCharacter() == owner)
                    continue;

                // Unless friendlyFire is set, only characters whose relationship value is -2 or
                // lower can be hit.
                if (!friendlyFire && owner.Relationships.CalculateRelationship(bodyPart.Avatar.TryGetCharacter()) > -2f)
                    continue;

                if (shortestDistance == 0 || hit.distance < shortestDistance)
                {
                    shortestDistance = hit.distance;
                    target = bodyPart;
                    // Overlaps at the start of the cast report a zero point, so the collider's bounds centre is used instead.
                    hitLocation = hit.distance == 0 && hit.point == Vector3.zero ? hit.collider.bounds.center : hit.point;
                }
            }

            if (target != null)
            {
                CharacterBase characterBase = target.Avatar.TryGetCharacter();

                if (characterBase != null)
                {
                    DamageTarget(characterBase, hitLocation);
                    return;
                }
            }
            
            SoundManager.PlayAudioAtPoint(onMissSounds, owner.transform.position);
        }

        private void DamageTarget(CharacterBase target, Vector3 hitLocation)
        {
            // Block and parry permissions from the asset travel with the context to the shared
            // damage routine.
            DamageContext damageContext = new DamageContext(target, owner, DamageForm.physical)
            {
                damageForm = DamageForm.physical
            };

            damageContext.allowBlock = this.allowBlock;
            damageContext.allowParry = this.allowParry;

            // Status effects are resolved at the owner's current level before being applied.
            List<LeveledStatusEffect> applyEffects =
                applyEffectsOnTarget.Select(a => a.GetLeveledStatusEffect(owner.Stats.Level)).ToList();

            CharacterAIUtility.DamageTarget(owner, target, new AIDamage()
            {
                knockbackHeight = knockbackHeight,
                knockbackStrength = knockbackStrength,
                damageMultiplier = damageMultiplier,
                applyEffects = applyEffects,
            }, damageContext, hitLocation);
            
            if (UnityEngine.Random.value < stunChance)
            {
                // Players use a separate stun duration from the shared balance settings.
                var stunTime = target is PlayerCharacter ? RPGBalance.Instance.playerStunTime : RPGBalance.Instance.basicStunTime;
                
                target.Stun(hitLocation, damageContext, stunTime);
            }

            SoundManager.PlayAudioAtPoint(onDamageSounds, owner.transform.position);
        }

        /// <summary>
        /// angle is added as a local x offset to the aim direction before normalising, not applied
        /// as a rotation in degrees. Only colliders on the NPC layer are returned.
        /// </summary>
        public RaycastHit[] ShootRay(float angle, float distance)
        {
            Vector3 aimDirection = (owner.GetAimDirection() + owner.transform.TransformDirection(new Vector3(angle, 0, 0))).normalized;
            Vector3 shootPosition = owner.EyePosition;
            Debug.DrawRay(shootPosition, aimDirection * distance, Color.blue, 0.5f);
            return Physics.RaycastAll(shootPosition, aimDirection, distance, 1 << GarratoGame.npcLayer);
        }

        /// <summary>
        /// Restores the physics, lookat and navigator rotation settings the attack may have
        /// changed, then lets the hang-back module finish before the base completion.
        /// </summary>
        protected override void OnAttackComplete()
        {
            if (hasDisabledPhysics)
            {
                hasDisabledPhysics = false;
                if (owner.Navigator != null)
                    owner.Navigator.EnablePhysics();
            }
            
            owner.DisableHeadLookat();
            
            if (owner.Navigator != null)
            {
                owner.Navigator.SlowWhenNotFacingTarget = true;
                owner.Navigator.UpdateRotation = true;
            }
            
            hangBackModule.OnComplete(owner, targetCharacter);
            
            base.OnAttackComplete();
        }

        /// <summary>
        /// An attack can be auto-cancelled only once it has begun its timed sequence.
        /// </summary>
        public override bool CanAutoCancelAttack()
        {
            return this.hasStartedAttack;
        }

        public override bool CanStunCancelAttack()
        {
            return !this.enableLeap;
        }

        /// <summary>
        /// The hang-back module is told about the old and new target before the base class replaces
        /// it.
        /// </summary>
        public override void SetTarget(CharacterBase target)
        {
            hangBackModule.OnTargetChange(owner, targetCharacter, target);
            
            base.SetTarget(target);
        }

        /// <summary>
        /// Keeps the current destination while it already lies between the scaled min and max range
        /// of the target; otherwise it samples a new point.
        /// </summary>
        private void MoveToTarget()
        {
            if (!owner.Navigator.IsStopped)
            {
                float distanceToDestination = Vector3.Distance(owner.Navigator.Destination, targetCharacter.transform.position);

                if (distanceToDestination < targetDistance * aiScale &&
                    distanceToDestination > minTargetDistance * aiScale)
                {
                    return;
                }
            }
            
            Vector3 targetPos = targetCharacter.transform.position;
            
            bool tooClose = Vector3.Distance(owner.transform.position, targetCharacter.transform.position) <= minTargetDistance * aiScale;

            // When within minimum range, the goal moves that far out from the target along the
            // line toward the owner; for example, min 2 and aiScale 1 places it 2 units back
            // toward the owner.
            if (tooClose)
            {
                targetPos += (owner.transform.position - targetCharacter.transform.position).normalized *
                             minTargetDistance * aiScale;
            }

            NavigatorHit hit;

            if (usePathing)
            {
                if (!owner.Navigator.SamplePath(targetPos, -1, -1, out hit))
                {
                    Debug.LogWarning("Failed to find valid simple attack path, canceling attack");
                    CancelAttack();
                    return;
                }
            }
            else
            {
                if (!owner.Navigator.SamplePosition(targetPos, -1, -1, out hit))
                {
                    Debug.LogWarning("Failed to find valid simple attack position, canceling attack");
                    CancelAttack();
                    return;
                }
            }

            // A sampled point more than 1 unit from the wanted spot cancels the attack instead of
            // moving somewhere unrelated.
            if (Vector3.Distance(hit.position, targetPos) > 1)
            {
                Debug.LogWarning("Failed to find valid simple attack hit, canceling attack");
                CancelAttack();
                return;
            }
            
            Vector3 destination = hit.position;
            
            owner.Navigator.IsStopped = false;
            // While backing away, automatic rotation and facing slowdown are off so the owner
            // keeps facing the target and moves at full speed.
            owner.Navigator.UpdateRotation = !tooClose;
            owner.Navigator.SlowWhenNotFacingTarget = !tooClose;
            
            owner.Navigator.SetDestination(destination);
        }
    }
}
