/*
 * Gives NPC AI states shared combat helpers. These cover line-of-sight raycasts, sphere sweeps
 * that turn body-part colliders into per-character hits, and damage built from owner stats and
 * balance-sheet values with knockback and status effects. They also cover bone-attached visuals, a
 * navigation-recalculation test and in-place yaw turning. The nested serializable classes hold
 * per-state settings plus runtime flags, and their Update methods are meant to be called each
 * tick. Yelling, hanging back behind a capped set of melee attackers, backing off and strafing all
 * read the owner's Navigator and write destinations and flags on it.
 */
using System.Collections.Generic;
using Garrato.Avatar;
using UnityEngine;

namespace Garrato.AI {
public static class CharacterAIUtility {
    /// <summary>
    /// Check if npc on target is in line of sight
    /// </summary>
    /// <param name="npc"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public static bool InLineOfSight(NonPlayerCharacter npc, CharacterBase target, int layer = -1) {
        // The ray starts at EyePosition but its direction is taken from the transform positions,
        // and its length is capped at the distance to the target so walls beyond the target are
        // ignored.
        Vector3 direction = target.Transform.position - npc.Transform.position;
        float distance = Vector3.Distance(target.Transform.position, npc.Transform.position);

        // -1 acts as "use the static layers", so an explicit all-layers mask of -1 can't be passed
        // through.
        layer = layer == -1 ? GarratoGame.GetStaticLayers() : layer;

        // Raycast towards the target, with a max ray length of the distance to the target.
        if(Physics.Raycast(npc.EyePosition, direction, out var raycastHit, distance, layer) ) {
            var owner = raycastHit.collider.gameObject.GetComponentInParent<CharacterBase>();
            if( owner == target ) {
                return true;
            } else {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Tests visibility as if the NPC stood at simulatedNPCPosition, for candidate move points; any
    /// static-layer hit before the target means blocked, since the target is not on those layers.
    /// </summary>
    public static bool InLineOfSight(NonPlayerCharacter npc, CharacterBase target, Vector3 simulatedNPCPosition) {
        Vector3 direction = target.Transform.position - simulatedNPCPosition;
        float distance = Vector3.Distance(target.Transform.position, simulatedNPCPosition);
        
        // Raycast towards the target, with a max ray length of the distance to the target.
        if(Physics.Raycast(npc.EyeOffset + simulatedNPCPosition, direction, out var raycastHit, distance, GarratoGame.GetStaticLayers())) {
            return false;
        }
        return true;
    }

    [System.Serializable]
    public class AIDamage {
        public float damageMultiplier;
        public float knockbackStrength;
        public float knockbackHeight;
        public List<LeveledStatusEffect> applyEffects;
    }

    public struct CharacterHit {
        public CharacterBase character;
        public Vector3 hitPosition;
        public CharacterBodyPart bodyPart;

        /// <summary>
        /// default(CharacterHit) has a null character, so IsValid is how callers tell "no hit"
        /// apart.
        /// </summary>
        public bool IsValid => character != null;
    }

    /// <summary>
    /// Colliders already overlapping at the start of a sweep report a zero point, so their point
    /// closest to the centre stands in.
    /// </summary>
    static Vector3 SweepHitPoint(RaycastHit hit, Vector3 center) {
        // Relies on Unity reporting distance 0 and point zero for colliders that overlap the
        // sphere at the start of the sweep.
        return hit.distance == 0f && hit.point == Vector3.zero ? hit.collider.ClosestPoint(center) : hit.point;
    }

    /// <summary>
    /// Gets all CharacterBase's inside a sphere and returns a list of those that are hit
    /// </summary>
    /// <param name="center"></param>
    /// <param name="radius"></param>
    /// <param name="attacker"></param>
    /// <param name="friendlyFire"></param>
    /// <param name="allowHitAttacker"></param>
    /// <returns></returns>
    public static List<CharacterHit> SphereHitAllCharacters(Vector3 center, float radius, CharacterBase attacker = null, bool friendlyFire = false, bool allowHitAttacker = false) {
        var hits = new List<CharacterHit>();
        var hitCharacters = new List<CharacterBase>();
        
        // A sphere swept 0.1 units forward approximates an overlap test while still returning
        // RaycastHits with points.
        foreach(var hit in Physics.SphereCastAll(center, radius, Vector3.forward, 0.1f, GarratoGame.DamagableLayers())) {
            var bodyPart = hit.collider.gameObject.GetComponent<CharacterBodyPart>();
            var hitPoint = SweepHitPoint(hit, center);

            // If the body part or the owner of the it is null discard the hit
            if(bodyPart == null || bodyPart.Avatar.TryGetCharacter() == null) {
                continue;
            }

            // Add the main owner/character of the body part
            // If the hit character is already in the target lists, don't add it
            if(hitCharacters.Contains(bodyPart.Avatar.TryGetCharacter())) {
                continue;
            }

            var owner = bodyPart.Avatar.TryGetCharacter();

            // The second element is also true when the owner is the attacker, and the third is
            // false only when the owner is the attacker and self-hits are off. For example, with a
            // non-null attacker and friendlyFire off, a third party gives (true,false,true) and
            // passes only if AllowedToDamage does. The attacker itself gives
            // (true,true,allowHitAttacker). With a null attacker the third element is always true,
            // so every character is added.
            switch((attacker != null, friendlyFire || owner == attacker, allowHitAttacker || owner != attacker)) {
                // attacker non null, friendlyFire, allowHitAttacker
                case (true, true, true) : {
                    var hitInfo = new CharacterHit {
                        character = bodyPart.Avatar.TryGetCharacter(),
                        hitPosition = hitPoint,
                        bodyPart = bodyPart,
                    };

                    hits.Add(hitInfo);
                    hitCharacters.Add(hitInfo.character);
                    break;
                }

                // attacker non null, friendlyFire, !allowHitAttacker
                case (true, true, false) : {
                    break;
                }

                // attacker non null, !friendlyFire, allowHitAttacker
                case (true, false, true) : {
                    if(attacker.AllowedToDamage(bodyPart.Avatar.TryGetCharacter())) {
                        var hitInfo = new CharacterHit {
                            character = bodyPart.Avatar.TryGetCharacter(),
                            hitPosition = hitPoint,
                            bodyPart = bodyPart,
                        };

                        hits.Add(hitInfo);
                        hitCharacters.Add(hitInfo.character);
                    }
                    break;
                }

                // attacker non null, !friendlyFire, !allowHitAttacker
                case (true, false, false) : {
                    break;
                }

                // attacker null, friendlyFire, allowHitAttacker
                case (false, true, true) : {
                    var hitInfo = new CharacterHit {
                        character = bodyPart.Avatar.TryGetCharacter(),
                        hitPosition = hitPoint,
                        bodyPart = bodyPart,
                    };

                    hits.Add(hitInfo);
                    hitCharacters.Add(hitInfo.character);
                    break;
                }

                // attacker null, friendlyFire, !allowHitAttacker
                case (false, true, false) : {
                    break;
                }

                // attacker null, !friendlyFire, allowHitAttacker
                case (false, false, true) : {
                    var hitInfo = new CharacterHit {
                        character = bodyPart.Avatar.TryGetCharacter(),
                        hitPosition = hitPoint,
                        bodyPart = bodyPart,
                    };

                    hits.Add(hitInfo);
                    hitCharacters.Add(hitInfo.character);
                    break;
                }

                // attacker null, !friendlyFire, !allowHitAttacker
                case (false, false, false) : {
                    break;
                }
            }
        }

        return hits;
    }

    /// <summary>
    /// Returns the nearest valid enemy on the NPC layer only, or default when none qualifies.
    /// </summary>
    public static CharacterHit SphereHitSingleCharacter(Vector3 center, float radius, CharacterBase attacker = null, bool friendlyFire = false) {
        var hits = Physics.SphereCastAll(
            center, 
            radius, 
            Vector3.forward, 
            0.01f, 
            (1 << GarratoGame.npcLayer) 
            );

        float distance = 0f;
        CharacterBodyPart bodyPart = null;
        Vector3 hitPosition = Vector3.zero;

        foreach(var hit in hits) {
            var part = hit.collider.gameObject.GetComponent<CharacterBodyPart>();

            // If the body part or the owner of the it is null discard the hit
            if(part == null || part.Avatar.TryGetCharacter() == null) {
                continue;
            }

            if(part.Avatar.TryGetCharacter() == attacker) {
                continue;
            }

            // If we are not allowed to damage friendly fire FF, check if the character is considered a enemy
            if(!friendlyFire && attacker != null) {
                // Without friendly fire, only characters whose relationship score from the
                // attacker is -2 or lower are kept.
                if (attacker.Relationships.CalculateRelationship(part.Avatar.TryGetCharacter(), false) > -2f) {  
                    continue;
                }
            }

            // A distance of 0 doubles as "nothing chosen yet", so a hit at distance 0 is replaced
            // by any later hit.
            if(distance == 0f || hit.distance < distance) {
                distance = hit.distance;
                bodyPart = part;
                hitPosition = SweepHitPoint(hit, center);
            }
        }

        if(bodyPart != null) {
            return new CharacterHit {
                character = bodyPart.Avatar.TryGetCharacter(),
                hitPosition = hitPosition,
                bodyPart = bodyPart,
            };
        } else {
            return default;
        }

    }

    public static void DamageTarget(CharacterBase owner, CharacterBase target, AIDamage damage, Vector3 hitLocation) {
        // Wraps the call with a physical-damage context aimed at the target and credited to the
        // owner.
        var context = new DamageContext(target, owner, DamageForm.physical) { damageForm = DamageForm.physical };

        DamageTarget(owner, target, damage, context, hitLocation);
    }

    public static void DamageTarget(CharacterBase owner, CharacterBase target, AIDamage damage, DamageContext context, Vector3 hitLocation) {
        // Apply damage
        var dmg = CalculateSimpleDamage(owner, damage.damageMultiplier);
        // NPC-on-NPC hits are scaled by a separate balance multiplier; hits involving a player use
        // the plain value.
        if(owner is NonPlayerCharacter && target is NonPlayerCharacter) {
            dmg *= RPGBalanceSheet.Instance.simpleDamageNpcVsNpcMult;
        }
        target.Stats.DamagePoint(dmg, hitLocation, context);
        // Give knockback
        Vector3 knockback = (target.transform.position + Vector3.up * damage.knockbackHeight) - owner.transform.position;
        target.Navigator?.Knockback(knockback, damage.knockbackStrength);
        // Lastly, apply status effects last because NPC lowHP logic aggroes if they're weakened
        target.ApplyEffects(damage.applyEffects.ToArray(), owner, StatusEffectVisibility.ShowEverywhere);
    }

    /// <summary>
    /// Used instead of RPGcalculator as the latter creates an unnecessary effect system instance
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="damageMultiplier"></param>
    /// <returns></returns>
    public static float CalculateSimpleDamage(CharacterBase owner, float damageMultiplier = 1f) {
        // damage = simpleDamageAdd + combinedMult × Level × (strength × simpleDamageStrengthMult +
        // simpleDamageStrengthAdd). For example, add 5, combined multiplier 1, level 3, strength
        // 10, strength multiplier 0.5 and strength add 1 give 5 + 1 × 3 × 6 = 23.
        var strength = owner.Stats.attributes.stats[CoreStats.strength].Value;

        var rBalance = RPGBalanceSheet.Instance;
        var damageAdd = rBalance.simpleDamageAdd;
        // Combines the sheet multiplier, the character's starting-attribute multiplier and the
        // caller's multiplier.
        var damageMult = rBalance.simpleDamageMult * owner.characterData.startingAttributes.Get().damageMultiplier * damageMultiplier;
        var strlevelMult = strength * rBalance.simpleDamageStrengthMult + rBalance.simpleDamageStrengthAdd;
        var damage = damageAdd + damageMult * (owner.Stats.Level * strlevelMult);
        return damage;
    }

    #region visual

    [System.Serializable]
    public class AIVisual {
        public VisualEffect visualEffect;
        public Vector3 rotationoffset;
        public string bone;
        public bool attachToBone;
    }

    public static VisualEffectInstance SpawnVisual(NonPlayerCharacter character, AIVisual visual) {
        return SpawnVisual(character, visual.visualEffect, visual.rotationoffset, visual.bone, visual.attachToBone);
    }

    public static VisualEffectInstance SpawnVisual(NonPlayerCharacter character, VisualEffect visualEffect, Vector3 rotationoffset, string bone, bool attachToBone) {
        // Returns default without playing anything when the named bone doesn't exist.
        var boneTransform = character.avatar.FindBone(bone);

        if(boneTransform == null) {
            return default;
        }

        // The effect is spawned at the bone position with no character, and ownership is applied
        // to the prefab afterwards.
        var instance = visualEffect.PlayEffect(boneTransform.transform.position, (CharacterBase)null);

        if(instance.prefab != null) {
            OwnedObject.ApplyOwnerTo(character, instance.prefab);

            // Orients the effect to the bone's rotation followed by the local Euler offset.
            instance.prefab.transform.rotation = boneTransform.transform.rotation * Quaternion.Euler(rotationoffset);

            if(attachToBone) {
                // When attached, the effect follows the bone; otherwise it stays where it spawned.
                instance.prefab.transform.parent = boneTransform.transform;
            }
        }
        return instance;
    }

    #endregion

    #region AI movement
    /// <summary>
    /// This function will calculate if it's needed to update the AI's navigation mesh destination
    /// </summary>
    /// <param name="character"></param>
    /// <param name="target"></param>
    /// <param name="maxDistance"></param>
    /// <returns></returns>
    public static bool NeedsNavigationCalculation(NonPlayerCharacter character, Vector3 target, float maxDistance) {
        // Compares against the current navigation destination, not the NPC's position, so a
        // destination already near the target suppresses a new path.
        return Vector3.Distance(character.Navigator.Destination, target) > maxDistance; 
    }

    /// <summary>
    /// A negative minDistance falls back to the max-only check. A maxDistance of zero or less
    /// always asks for a recalculation. Otherwise only a destination outside the band asks for one:
    /// with min 3.8 and max 5, a destination 4.5 from the target returns false.
    /// </summary>
    public static bool NeedsNavigationCalculation(NonPlayerCharacter character, Vector3 target, float minDistance, float maxDistance) {
        if(minDistance < 0f) {
            return NeedsNavigationCalculation(character, target, maxDistance);
        }

        var distance = Vector3.Distance(character.Navigator.Destination, target);

        return maxDistance <= 0f || distance > maxDistance || distance < minDistance; 
    }

    #endregion

    #region commands
    public static bool TurnTowardsTarget(
        NonPlayerCharacter character,
        Vector3 targetPosition,
        float rotateSpeed,
        float closeValue = 0.1f
        ) {
        var modTarget = targetPosition;
        var modSelf = character.transform.position;
        var modForward = character.transform.forward;

        // Flattening all three vectors makes the check and the turn yaw-only, whatever the height
        // difference.
        modTarget.y = 0f;
        modSelf.y = 0f;
        modForward.y = 0f;

        var angle = Vector3.Angle((modTarget - modSelf).normalized, modForward);

        // The angle is in degrees. With closeValue 0 the method keeps turning until the directions
        // match exactly.
        if(angle <= closeValue) {
            return true;
        }        

        var lookVec = (modTarget - modSelf).normalized;

        // The turn rate is scaled by the animator's speed-modifier stack, starting from 1.
        var animSpeed = rotateSpeed * character.animator.ModifyAnimationSpeed.RunStack(1f);

        // Turns faster at large angles and never below a tenth of the rate: at 180° the factor is
        // 0.5, while at 20° the factor of 0.056 is raised to 0.1.
        animSpeed *= Time.deltaTime * Mathf.Max(0.1f, angle / 360f);

        // RotateTowards treats animSpeed as a maximum step in radians.
        var tRot = Quaternion.LookRotation(Vector3.RotateTowards(modForward, lookVec, animSpeed, 0f)).eulerAngles;

        var euler = character.transform.localRotation.eulerAngles;

        // Only the yaw is replaced, and the existing pitch and roll are kept.
        character.transform.localRotation = Quaternion.Euler(euler.x, tRot.y, euler.z);

        return false;
    }

    [System.Serializable]
    public class YellState {
        [UnityEngine.SerializeField] public float yellDelay = 0.5f;
        [UnityEngine.SerializeField] public float yellDistance = 5f;
        [System.NonSerialized] public float visualAISignalTime;

        public void Update(NonPlayerCharacter owner, CharacterBase targetEnemy) {
            // Fires at most once per yellDelay, and setting visualAISignalTime to -1 forces an
            // immediate yell.
            if(Time.time > visualAISignalTime + yellDelay || visualAISignalTime == -1f) {
                if(targetEnemy != null) {
                    // The yell's audible range is scaled by the owner's yelling-modifier stack.
                    var yellDistance = this.yellDistance * owner.YellingMultiplierModifier.RunStack(1f);

                    var yellAIMessage = new EnemyYellAIMessage() {
                        yeller = owner,
                        attacker = targetEnemy,
                    };

                    // Play a sound if the sound is in the specified distance
                    WorldSingleton<CharacterManager>.Instance.PlayAISound(owner.Transform.position, yellDistance, targetEnemy, yellAIMessage);

                    WorldSingleton<CharacterManager>.Instance.SendVisualAIMessage(targetEnemy, owner.Transform.position, yellAIMessage);

                    // The timer only restarts once a yell goes out, so a null target lets the next
                    // call try again straight away.
                    visualAISignalTime = Time.time;
                }
            }
        }
    }

    [System.Serializable]
    public class HangBackState {
        [UnityEngine.SerializeField] public bool enableMeleeHangbackFeature;
        [UnityEngine.SerializeField] public float hangBackDistance = 4f;
        [UnityEngine.SerializeField] public float hangBackDistanceRange = 2f;
        [UnityEngine.SerializeField] public int maxEnemiesAttacking = 2;
        [UnityEngine.SerializeField] public float tauntProbability;
        [UnityEngine.SerializeField] public float rotateSpeed;
        [System.NonSerialized] public bool isHangingBack;
        
        /// <summary>
        /// Moves the owner off both of the old target's lists and queues it as a waiting melee
        /// attacker on the new one; does nothing while the feature is off.
        /// </summary>
        public void OnTargetChange(NonPlayerCharacter owner, CharacterBase oldTarget, CharacterBase newTarget) {
            if(!enableMeleeHangbackFeature) {
                return;
            }

            if(oldTarget != null) {
                oldTarget.EnemyTracker.OnEnemyStopWaitMeleeAttack(owner);
                oldTarget.EnemyTracker.OnEnemyStopMeleeAttack(owner);
            }

            if(newTarget != null) {
                newTarget.EnemyTracker.OnEnemyStartWaitMeleeAttack(owner, maxEnemiesAttacking);
            }
        }

        public void OnComplete(NonPlayerCharacter owner, CharacterBase targetCharacter) {
            if(!enableMeleeHangbackFeature) {
                return;
            }

            if(targetCharacter != null) {
                targetCharacter.EnemyTracker.OnEnemyStopWaitMeleeAttack(owner);
                targetCharacter.EnemyTracker.OnEnemyStopMeleeAttack(owner);
            }
        }

        /// <summary>
        /// Returns true while the owner is hanging back, which callers can use to skip their own
        /// melee approach.
        /// </summary>
        public bool Update(NonPlayerCharacter owner, CharacterBase targetCharacter) {
            if(!enableMeleeHangbackFeature) {
                return false;
            }
            var attacking = targetCharacter != null && targetCharacter.EnemyTracker.attackingMeleeEnemies.ContainsKey(owner);

            // If the target has too many melee attackers, enable hangback
            if(targetCharacter != null && !attacking && targetCharacter.EnemyTracker.MeleeAttackingEnemiesCount() >= RPGBalance.Instance.attackerMaxPerTarget) {
                isHangingBack = true;

                HangBack(owner, targetCharacter);

                return true;
            } else {
                isHangingBack = false;

                // And if we are not already on the list, add us as a attacker
                if(!attacking && targetCharacter != null) {
                    // Joining the attackers also takes the owner off the target's waiting list.
                    targetCharacter.EnemyTracker.OnEnemyStartMeleeAttack(owner, maxEnemiesAttacking);
                    targetCharacter.EnemyTracker.OnEnemyStopWaitMeleeAttack(owner);
                }

                return false;
            }
        }

        private void HangBack(NonPlayerCharacter owner, CharacterBase targetCharacter) {
            // If we are in proximity, just wait for the melee attackers to finish their state
            // Fire taunt
            // Else move in
            var targetPosition = targetCharacter.transform.position;

            var distance = Vector3.Distance(targetPosition, owner.transform.position);
            
            // Waits inside a ring around the target. With the defaults of 4 and 2, the ring runs
            // from 3 to 5 units away, ends excluded.
            if(distance > (hangBackDistance - hangBackDistanceRange/2) && distance < (hangBackDistance + hangBackDistanceRange/2)) {
                // There is a chance to taunt the player in this proximity. Otherwise just stand still, which is the more common
                // This also only taunts if probability lands in this update tick
                if(Random.value < (tauntProbability * Time.deltaTime) && owner.CurrentHandStateHandler != null) {
                    owner.CurrentHandStateHandler.ControllerState.Playable.SetTrigger("taunt");
                } else {
                    // Overwrite the navigator
                    owner.Navigator.UpdateRotation = false;

                    // Make sure we look at the player
                    TurnTowardsTarget(owner, targetCharacter.transform.position, rotateSpeed, closeValue: 0f);
                }
            return;
            }

            // If not, get inside the proximity distance


            // do a navigation update after this
            if(!CharacterAIUtility.NeedsNavigationCalculation(owner, targetPosition, hangBackDistance - 0.2f, hangBackDistance * 1.25f)) {
                return;
            }
            
            if(owner.Navigator.SamplePosition(targetPosition, hangBackDistance, hangBackDistance * 2f, out var hit)) {
                owner.Navigator.SetDestination(hit.position);
                owner.Navigator.IsStopped = false;
                // The navigator steers rotation itself only when the sampled point lies farther
                // than hangBackDistance from the target.
                owner.Navigator.UpdateRotation = Vector3.Distance(hit.position, targetPosition) > hangBackDistance;
            }
        }
    }
    [System.Serializable]
    public class MoveBackState {
        [UnityEngine.SerializeField] public float lastMoveBackFailureTime;
        [UnityEngine.SerializeField] public float moveBackChance;
        [UnityEngine.SerializeField] public float moveBackDistanceDesire;
        [UnityEngine.SerializeField] public float moveBackDistanceMax;
        [UnityEngine.SerializeField] public float moveBackDistanceMin;
        [System.NonSerialized] public float lastMoveFailureTime;
        [System.NonSerialized] public bool isMovingBack;
        [System.NonSerialized] public float moveBackFailureDelay;
        public void Update(bool hasAttacked, NonPlayerCharacter owner, CharacterBase targetCharacter) {
            if(isMovingBack) {
                // While a retreat is under way the method only watches for arrival or a stop, then
                // restores the normal stopped, slow-when-not-facing state.
                if(owner.Navigator.RemainingDistance <= 0.3f || owner.Navigator.IsStopped) {
                    isMovingBack = false;
                    owner.Navigator.IsStopped = true;
                    owner.Navigator.SlowWhenNotFacingTarget = true;
                }

                return;
            }

            // Skips the tick after an attack and for moveBackFailureDelay seconds after a failed
            // path sample.
            if(hasAttacked || Time.time < moveBackFailureDelay + lastMoveBackFailureTime) {
                return;
            }

            var toTarget = targetCharacter.transform.position - owner.transform.position;

            // Moves back only when closer than moveBackDistanceDesire, and rolls the chance per
            // second scaled by frame time.
            if(Random.value > moveBackChance * Time.deltaTime || toTarget.magnitude >= moveBackDistanceDesire) {
                return;
            }

            var maxDistance = moveBackDistanceMax;
            if(toTarget.magnitude < moveBackDistanceDesire) {
                // With moveBackDistanceMax 3 and the target 4 units away, the upper bound becomes
                // 4.
                maxDistance = Mathf.Max(moveBackDistanceMax, toTarget.magnitude);
            }

            var distance = Random.Range(moveBackDistanceMin, maxDistance);
            // Steps straight away from the target by a random distance between the minimum and the
            // bound.
            var directionVector = -toTarget.normalized;
            var position = owner.transform.position + directionVector * distance;

            // A retreat point without a clear line of sight to the target is rejected.
            if(!CharacterAIUtility.InLineOfSight(owner, targetCharacter, position)) {
                lastMoveFailureTime = Time.time;
                return;
            }

            // The candidate is snapped to a reachable navigation point within moveBackDistanceMax,
            // and the retreat is abandoned if none is found.
            if(!owner.Navigator.SamplePath(position, moveBackDistanceMax, out var hit)) {
                lastMoveBackFailureTime = Time.time;
                return;
            }

            owner.Navigator.SetDestination(hit.position);

            isMovingBack = true;
            owner.Navigator.IsStopped = false;
            // Rotation updates and slowing are switched off so the NPC can back away while still
            // facing its target.
            owner.Navigator.UpdateRotation = false;
            owner.Navigator.SlowWhenNotFacingTarget = false;
            owner.StartRun();
        }
    }

    [System.Serializable]
    public class StrafeState {
        [UnityEngine.SerializeField] public float moveSideFailureDelay;
        [UnityEngine.SerializeField] public float moveSideChance;
        [UnityEngine.SerializeField] public float moveSideDistanceMax;
        [UnityEngine.SerializeField] public float moveSideDistanceMin;
        [System.NonSerialized] public bool isMovingSide;
        [System.NonSerialized] public float lastMoveFailureTime;

        public void Update(bool hasAttacked, NonPlayerCharacter owner, CharacterBase targetCharacter) {
            if(isMovingSide) {
                if(owner.Navigator.RemainingDistance <= 0.3f || owner.Navigator.IsStopped) {
                    isMovingSide = false;
                    owner.Navigator.IsStopped = true;
                    owner.Navigator.SlowWhenNotFacingTarget = true;
                }

                return;
            }
                     
            // Both failure paths below write lastMoveFailureTime, so either one delays the next
            // strafe by moveSideFailureDelay.
            if(hasAttacked || Time.time < moveSideFailureDelay + lastMoveFailureTime) {
                return;
            }

            var chance = Random.value;
            if(chance > moveSideChance * Time.deltaTime) {
                return;
            }

            var toTarget = targetCharacter.transform.position - owner.transform.position;
            var distance = Random.Range(moveSideDistanceMin, moveSideDistanceMax);
            // Crossing the direction to the target with world up gives a sideways vector, and the
            // random sign picks left or right.
            var directionVector = Vector3.Cross(toTarget.normalized, Vector3.up) * (Random.value > 0.5f ? -1 : 1);
            var position = owner.transform.position + directionVector * distance;

            if(!CharacterAIUtility.InLineOfSight(owner, targetCharacter, position)) {
                lastMoveFailureTime = Time.time;
                return;
            }

            if(!owner.Navigator.SamplePath(position, moveSideDistanceMax, out var hit)) {
                lastMoveFailureTime = Time.time;
                return;
            }
            
            owner.Navigator.SetDestination(hit.position);

            isMovingSide = true;
            owner.Navigator.IsStopped = false;
            owner.Navigator.UpdateRotation = false;
            owner.Navigator.SlowWhenNotFacingTarget = false;
            // Strafing walks, unlike the retreat above, which runs.
            owner.StartWalk();
        }
    }

    #endregion
}
}
