/*
 * Drives an NPC melee attack. Init equips the best melee item and rolls a delay. Each Update tries
 * a frame-scaled parry, handles look-at and hang-back, and moves toward or away from the target to
 * stay between the item's minimum and maximum attack distances; it swings once after the delay and
 * completes after the item's attackTime. A subscription to the target's hand-state handler lets
 * the NPC try an instant parry whenever the target starts a swing. That subscription is removed on
 * target change, completion and cancel, and the hang-back module is told of each. Most tuning
 * comes from the equipped item's behaviour data, so meleeItem must be set before those values are
 * read.
 */
using System;
using Garrato;
using Garrato.Animation;
using Garrato.Avatar;
using Garrato.AI;
using Garrato.Item;
using ImGuiNET;
using UnityEngine;
namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Melee Attack")]
    public class MeleeAttack : CharacterAttack
    {
        /// <summary>
        /// Records which branch Update last took; only DrawDearDebugger reads it.
        /// </summary>
        private enum MeleeAttackState
        {
            Stalling,
            Attacking,
            TooFar,
            TooCloseAndAttacking,
            Parrying,
            HangingBack
        }

        [Header("Attack Settings")]
        public float pursueVoiceDelay = 5;
        public float lookAtDistance = 10;
        public float distanceAllowance = 0.1f;
        [Header("Movement")]
        public float navigationCheckDelay;
        public float aimMinParryTime = 0.5f;
        public float aimMaxParryTime = 1.0f;
        [Header("Instant Parrying")]
        [Header("Aim Parrying")]            
        public float aimParryProbability;

        [Header("Melee Hang Back")]
        public CharacterAIUtility.HangBackState hangBackModule = new CharacterAIUtility.HangBackState();

        /// <summary>
        /// Reads through meleeItem on every access, so it needs an equipped item.
        /// </summary>
        private MeleeItemAIBehavior MeleeItemBehavior => meleeItem.GetBehaviorData();

        private bool isOrbiting;
        private bool hasStartedAttack;
        private float startTime;
        private float pursueVoiceTime;
        private float navigationCheckTime;
        private bool navigationCheckBack;
        private bool hasAttacked;
        private bool isParrying;
        /// <summary>
        /// Random wait before the swing, rolled once in Init between the item's attackDelayMin and
        /// attackDelayMax.
        /// </summary>
        private float nextMeleeDelay;
        private bool isHangingBack;
        private IAIMeleeItem meleeItem = null;
        private MeleeAttackState state = MeleeAttackState.Stalling;
        /// <summary>
        /// Handler whose OnAttackStartEvent this attack is subscribed to, kept so the subscription
        /// can be removed later.
        /// </summary>
        private MeleeHandStateHandler registeredTargetHandler;

        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);
            owner.DisableHeadLookat();
            if (EquipItem(true))
            {
                // Only rolled when an item was equipped; otherwise EquipItem has already completed
                // the attack.
                nextMeleeDelay = UnityEngine.Random.Range(MeleeItemBehavior.attackDelayMin, MeleeItemBehavior.attackDelayMax);
            }
        }

        public override void OnTargetHandStateHandlerChange(HandStateHandler newHandler, HandStateHandler oldHandler)
        {
            // Both casts yield null for non-melee handlers, so only melee handlers are subscribed
            // or unsubscribed.
            MeleeHandStateHandler oldMeleeHandler = oldHandler as MeleeHandStateHandler;
            if (oldMeleeHandler != null)
            {
                oldMeleeHandler.OnAttackStartEvent -= OnTargetAttackStart;
            }
            MeleeHandStateHandler newMeleeHandler = newHandler as MeleeHandStateHandler;
            if (newMeleeHandler != null)
            {
                newMeleeHandler.OnAttackStartEvent += OnTargetAttackStart;
            }
            // Recorded even when null, meaning no subscription remains to remove.
            registeredTargetHandler = newMeleeHandler;
        }

        private void OnTargetAttackStart()
        {
            if (targetCharacter == null)
            {
                return;
            }
            MeleeHandStateHandler meleeHandler = owner.CurrentHandStateHandler as MeleeHandStateHandler;
            MeleeHandStateHandler opHandler = targetCharacter?.CurrentItemHandStateHandler as MeleeHandStateHandler;
            // Both the NPC and the target must hold melee handlers for a parry to be tried.
            if (meleeHandler == null || opHandler == null)
            {
                return;
            }
            // instant parry
            float instantParryProbability = Mathf.Lerp(MeleeItemBehavior.instantParryProbabilityLow, MeleeItemBehavior.instantParryProbabilityHigh, 0.5f);
            // The probability is the midpoint of the item's low and high instant-parry chances;
            // e.g. 0.2 and 0.6 give 0.4.
            float parryTime = UnityEngine.Random.Range(MeleeItemBehavior.instantMinParryTime, MeleeItemBehavior.instantMaxParryTime);
            TryParry(instantParryProbability, parryTime);
        }

        private void TryUpdateLoopParry(float probabilityMultiplier)
        {
            MeleeHandStateHandler opHandler = targetCharacter?.CurrentItemHandStateHandler as MeleeHandStateHandler;
            if (opHandler == null)
            {
                return;
            }
            // Called every frame, so the chance is scaled by the frame time Update passes in.
            if (opHandler.state == ItemHandStateHandler.State.Aiming)
            {
                // aim parry
                float parryTime = UnityEngine.Random.Range(aimMinParryTime, aimMaxParryTime);
                // e.g. aimParryProbability 0.5, parryChance 1 and a 0.02 s frame give 0.01 per
                // frame, about 0.5 per second.
                TryParry(probabilityMultiplier * aimParryProbability * MeleeItemBehavior.parryChance, parryTime);
            }
            else
            {
                // idle parry
                float parryTime = UnityEngine.Random.Range(MeleeItemBehavior.idleMinParryTime, MeleeItemBehavior.idleMaxParryTime);
                TryParry(probabilityMultiplier * MeleeItemBehavior.idleParryProbability * MeleeItemBehavior.parryChance, parryTime);
            }
        }

        private void TryParry(float probability, float parryTime)
        {
            if (owner == null)
            {
                return;
            }
            // While a parry is already running, only the NPC's facing is updated.
            if (isParrying)
            {
                CharacterAIUtility.TurnTowardsTarget(owner, targetCharacter.transform.position, MeleeItemBehavior.rotateSpeed, 0f);
                return;
            }
            if (isHangingBack)
            {
                return;
            }
            // Random.value lies in [0, 1], so a probability of 1 or more always passes, and 0
            // passes only on an exact 0 roll.
            if (UnityEngine.Random.value > probability)
            {
                return;
            }
            if (targetCharacter == null)
            {
                return;
            }
            // Parries are only attempted within the item's parryDistance.
            if (Vector3.Distance(owner.transform.position, targetCharacter.transform.position) > MeleeItemBehavior.parryDistance)
            {
                return;
            }
            MeleeHandStateHandler meleeHandler = owner.CurrentHandStateHandler as MeleeHandStateHandler;
            if (meleeHandler == null)
            {
                return;
            }
            // Set before ForceParry so the completion callback, which clears it, acts on a parry
            // already marked as running.
            isParrying = true;
            bool success = meleeHandler.ForceParry(parryTime, () =>
            {
                isParrying = false;
            });
            // A refused parry clears the flag at once so later attempts can proceed.
            if (!success)
            {
                isParrying = false;
                return;
            }
            // Movement is halted; Update sets it again once the parry ends and its distance
            // branches run.
            owner.Navigator.IsStopped = true;
        }

        private bool EquipItem(bool unsheath)
        {
            // With no melee item the attack ends immediately and false is returned, so callers
            // must stop on false.
            meleeItem = owner.GetBestItem<IAIMeleeItem>(true);
            if (meleeItem == null)
            {
                OnAttackComplete();
                return false;
            }
            owner.AIEquipItem((EquipItem)meleeItem, unsheath);
            return true;
        }

        public override void Update()
        {
            // Time.deltaTime is passed as the probability multiplier, making the parry chance per
            // second instead of per frame.
            TryUpdateLoopParry(Time.deltaTime);
            if (isParrying)
            {
                // While parrying, everything else is skipped, including movement and the swing
                // timer.
                state = MeleeAttackState.Parrying;
                return;
            }
            
            // Distance is only read once targetCharacter is known to be non-null.
            if (targetCharacter == null)
            {
                owner.DisableHeadLookat();
                return;
            }
            var dist = Vector3.Distance(targetCharacter.transform.position, owner.transform.position);
            if (targetCharacter != null && dist < lookAtDistance && !owner.IsStunned)
            {
                owner.SetHeadLookat(CharacterAvatar.LookAtMode.head, targetCharacter.EyePosition);
            }
            else
            {
                owner.DisableHeadLookat();
            }

            // The hang-back module returns true while it controls the NPC, which skips movement
            // and attacking.
            if (hangBackModule.Update(owner, targetCharacter))
            {
                // Don't do anything when hanging back
                return;
            }

            // The approach branch applies only before the attack starts; after that, a target
            // beyond maxAttackDistance falls to the Attacking branch and the NPC stays put.
            if (dist > MeleeItemBehavior.maxAttackDistance && !hasStartedAttack)
            {
                // far away, move closer before attacking
                state = MeleeAttackState.TooFar;
                if (!MoveToTarget(false))
                {
                    // Only a failed path sample cancels; a throttled or skipped navigation step
                    // counts as success.
                    CancelAttack();
                }
                return;
            }
            else if (dist < MeleeItemBehavior.minAttackDistance)
            {
                // too close before attack or attacking
                state = MeleeAttackState.TooCloseAndAttacking;
                // Backs away to regain minAttackDistance; the result is ignored here.
                MoveToTarget(true);
                owner.Navigator.IsStopped = false;
            }
            else
            {
                state = MeleeAttackState.Attacking;
                owner.Navigator.IsStopped = true;
            }
            CharacterAIUtility.TurnTowardsTarget(owner, targetCharacter.transform.position, MeleeItemBehavior.rotateSpeed, 0f);

            // Melee attack time 
            if (!hasStartedAttack)
            {
                // The first in-range frame only records startTime, so nextMeleeDelay counts from
                // then.
                hasStartedAttack = true;
                startTime = Time.time;
                return;
            }
            if (startTime + nextMeleeDelay < Time.time)
            {
                if (!hasAttacked)
                {
                    owner.Voice.PlayVoice(CharacterVoices.CharacterVoice.attack, overrideCurrent: false);
                    // Re-equips if the item is missing; EquipItem completes the attack when none
                    // is found.
                    if (meleeItem == null)
                    {
                        if (!EquipItem(true))
                            return;
                    }
                    var targetPos = targetCharacter.EyePosition;
                    // The horizontal unit vector from owner to target is halved, so the aim point
                    // sits 0.5 units past the target's eyes along that line.
                    var sightOffset = (new Vector3(targetCharacter.transform.position.x, 0, targetCharacter.transform.position.z) - new Vector3(owner.transform.position.x, 0, owner.transform.position.z)).normalized * 0.5f;
                    targetPos += sightOffset;
                    Debug.DrawLine(targetPos, targetPos + Vector3.up);
                    owner.SetAimDirection(targetPos);
                    // hardAttackChance picks a charged swing with a random aim time; otherwise a
                    // fixed 0.1 s aim is used.
                    if (UnityEngine.Random.value < MeleeItemBehavior.hardAttackChance)
                    {
                        float aimTime = UnityEngine.Random.Range(MeleeItemBehavior.aimTimeMin, MeleeItemBehavior.aimTimeMax);
                        meleeItem.AIAttack(aimTime);
                    }
                    else
                    {
                        meleeItem.AIAttack(0.1f);
                    }
                    hasAttacked = true;
                }
                else
                {
                    // Completes attackTime after the swing was due; e.g. nextMeleeDelay 1.2 and
                    // attackTime 0.8 finish just after 2 s from startTime.
                    if (startTime + nextMeleeDelay + MeleeItemBehavior.attackTime < Time.time)
                    {
                        OnAttackComplete();
                    }
                }
            }
        }

        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            IAIMeleeItem bestMeleeItem = npc.GetBestItem<IAIMeleeItem>(true);
            if (bestMeleeItem == null)
            {
                return -1;
            }

            // With the global path check on, a target with no sampled path within
            // maxAttackDistance yields -1.
            if (RPGBalance.Instance.aiEnableMeleePathCheck)
            {
                NavigatorHit hit;
                bool success = npc.Navigator.SamplePath(target.transform.position, bestMeleeItem.GetBehaviorData().maxAttackDistance, out hit);
                if (!success)
                {
                    return -1f;
                }
            }
            var weightScale = bestMeleeItem.GetAIValue(true);

            float dist = Vector3.Distance(target.transform.position, npc.transform.position);
            // Distance is floored at 1 so very close targets don't push the cost toward zero; e.g.
            // 0.4 becomes 1.
            if (dist < 1.0f)
            {
                dist = 1.0f;
            }

            // e.g. distance 6, aiMeleeDistanceCost 2 and an AI value of 5 give 0.6; nearer targets
            // and higher-valued items cost less.
            return dist / RPGBalance.Instance.aiMeleeDistanceCost / weightScale;
        }

        private bool MoveToTarget(bool moveBack)
        {
            // The pursue line plays at most once per pursueVoiceDelay seconds.
            if (pursueVoiceTime + pursueVoiceDelay < Time.time)
            {
                pursueVoiceTime = Time.time;
                owner.Voice.PlayVoice(CharacterVoices.CharacterVoice.pursue, overrideCurrent: false);
            }
            var movePosition = targetCharacter.transform.position;
            // -1 marks an approach; when backing away, the minimum attack distance is the gap to
            // keep.
            float minDist = moveBack ? MeleeItemBehavior.minAttackDistance : -1.0f;
            float autoStopDist = MeleeItemBehavior.maxAttackDistance;

            // Returns early when the NPC already satisfies the distance within the allowance, so
            // no path is sampled.
            if (!CharacterAIUtility.NeedsNavigationCalculation(owner, movePosition, minDist, moveBack ? minDist + distanceAllowance : distanceAllowance))
            {
                return true;
            }
            
            bool hangForward = false;
            // If the position is getting too close let's hang back
            if (minDist != -1.0f)
            {
                float hangBackDist = Vector3.Distance(owner.transform.position, movePosition);
                if (hangBackDist < minDist)
                {
                    // The destination becomes the point on the owner's side of the target, midway
                    // between the min and max attack distances; e.g. 1 and 3 put it 2 units from
                    // the target.
                    movePosition = ((owner.transform.position - movePosition).normalized * ((minDist + autoStopDist) / 2.0f)) + movePosition;
                    hangForward = true;
                }
            }

            // Path sampling is throttled to once per navigationCheckDelay, except that a
            // hang-forward move is always recomputed; throttled calls report success.
            if (navigationCheckTime + navigationCheckDelay < Time.time || hangForward)
            {
                navigationCheckTime = Time.time;
            }
            else
            {
                return true;
            }
            
            NavigatorHit hit;
            bool success = owner.Navigator.SamplePath(movePosition, hangForward ? 0 : minDist, MeleeItemBehavior.maxAttackDistance, out hit);
            if (!success)
            {
                return false;
            }
            // Rejects a hit more than half the owner's eye height below the target, or more than
            // half the target's eye height above it; e.g. an eye offset of 1.6 allows 0.8.
            if (hit.position.y < movePosition.y - owner.EyeOffset.y / 2.0f)
            {
                return false;
            }
            if (hit.position.y > movePosition.y + targetCharacter.EyeOffset.y / 2.0f)
            {
                return false;
            }
            owner.Navigator.IsStopped = false;
            // While backing away the navigator does not rotate, leaving facing to
            // TurnTowardsTarget in Update.
            owner.Navigator.UpdateRotation = !moveBack;
            // A destination already within distanceAllowance of the hit is left alone, so the path
            // is not reset on every check.
            if (Vector3.Distance(owner.Navigator.Destination, hit.position) < distanceAllowance)
            {
                return true;
            }
            owner.Navigator.SetDestination(hit.position);
            if (hangForward)
            {
                // Ensure we don't proc slowing down again with hang forward
                owner.Navigator.SlowWhenNotFacingTarget = false;
            }
            else
            {
                owner.Navigator.SlowWhenNotFacingTarget = true;
            }
            return true;
        }

        public override bool SupportsChance()
        {
            return true;
        }

        public override void SetTarget(CharacterBase target)
        {
            if (targetCharacter != null)
            {
                // Remove hand state register
                if (registeredTargetHandler != null)
                {
                    registeredTargetHandler.OnAttackStartEvent -= OnTargetAttackStart;
                }
            }
            // The hang-back module receives the old and new targets before the base class replaces
            // targetCharacter.
            hangBackModule.OnTargetChange(owner, targetCharacter, target);
            base.SetTarget(target);
        }

        protected override void OnAttackComplete()
        {
            if (targetCharacter != null)
            {
                // Remove hand state register
                if (registeredTargetHandler != null)
                {
                    registeredTargetHandler.OnAttackStartEvent -= OnTargetAttackStart;
                }
                // Hang-back completion runs here only when a target exists, unlike CancelAttack,
                // which always calls it.
                hangBackModule.OnComplete(owner, targetCharacter);
            }
            if (owner.Navigator != null)
            {
                // Restores the default that a hang-forward move may have switched off.
                owner.Navigator.SlowWhenNotFacingTarget = true;
            }
            base.OnAttackComplete();
        }

        public override void CancelAttack()
        {
            // Remove hand state register
            if (registeredTargetHandler != null)
            {
                registeredTargetHandler.OnAttackStartEvent -= OnTargetAttackStart;
            }
            hangBackModule.OnComplete(owner, targetCharacter);
            base.CancelAttack();
        }

        public override void DrawDearDebugger()
        {
            ImGui.Text($"State: {state.ToString()}");
            // Prints SlowWhenNotFacingTarget under this label.
            ImGui.Text($"Is Moving Back: {owner.Navigator.SlowWhenNotFacingTarget.ToString()}");
        }
    }
}
