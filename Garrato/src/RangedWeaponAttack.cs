/*
 * Drives an NPC attack with an equipped ranged item. Init equips the best ranged item and draws a
 * random delay. Each Update points head and aim at the target's eyes and chases it until the item
 * can aim and line of sight holds. Once aim and sight hold, it either stops the owner or lets the
 * strafe and move-back modules move it, turns toward the target, shoots once after the delay, and
 * ends when attack time and aim time have run out. After the attack has started, losing aim or
 * sight no longer sends the owner back to chasing. GetCost scores the same item choice with three
 * formulas.
 */
using Garrato.AI;
using Garrato.Avatar;
using Garrato.Item;
using ImGuiNET;
using System;
using System.Collections.Generic;
using UnityEngine;
using static Garrato.AI.CharacterAIUtility;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Ranged Weapon Attack")]
    public class RangedWeaponAttack : CharacterAttack
    {
        [Header("Base Settings")]
        public float rotateSpeed;
        public float pursueVoiceDelay = 5.0f;

        [Header("Filter")]
        public List<ItemData> baseItemDataFilterBlacklist;
        public List<ItemData> baseItemDataFilterWhitelist;

        /// <summary>
        /// Movement modules updated every frame with hasAttacked; while either reports movement,
        /// the navigator is left to them and completion waits.
        /// </summary>
        [Header("Modules")]
        public MoveBackState movebackState = new MoveBackState();
        public StrafeState strafeState = new StrafeState();

        [Header("Costs")]
        public float normalCostMultiplier = 1.0f;
        public float noLOSCostMultiplier = 1.0f;

        bool hasStartedAttack;
        float startTime;
        bool hasAttacked;
        float pursueVoiceTime;

        IAIRangedItem rangedItem;

        /// <summary>
        /// Last target position sent to the navigator by MoveToTarget, used to skip re-pathing when
        /// the target has barely moved.
        /// </summary>
        Vector3 targetCharacterPosition;

        /// <summary>
        /// Random wait from startTime before shooting, drawn in Init from the item's attack delay
        /// range.
        /// </summary>
        float nextMeleeDelay;

        /// <summary>
        /// Aim time of the last shot, drawn when shooting and added to the completion time.
        /// </summary>
        float lastAimSpeed;

        /// <summary>
        /// Reads the current item on every access, so it follows whichever item EquipItem picked
        /// last.
        /// </summary>
        RangedItemAIBehavior RangedItemBehavior => rangedItem.GetBehaviorData();

        public override void DrawDearDebugger()
        {
            base.DrawDearDebugger();
            ImGui.Text($"Has Started Attack: {hasStartedAttack}");
            ImGui.Text($"Has Attacked: {hasAttacked}");
            ImGui.Text($"Start Time: {startTime}");
            ImGui.Text($"Next Attack Time: {nextMeleeDelay}");
            ImGui.Text($"Last Aim Speed: {lastAimSpeed}");
            ImGui.Text($"Is Moving Side: {strafeState.isMovingSide}");
            ImGui.Text($"Is Moving Back: {movebackState.isMovingBack}");
        }

        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);

            if (EquipItem(false))
            {
                // Only drawn when an item was found; for example, attackDelayMin 1 and
                // attackDelayMax 3 give a wait between 1 and 3 s.
                nextMeleeDelay = UnityEngine.Random.Range(RangedItemBehavior.attackDelayMin, RangedItemBehavior.attackDelayMax);
            }
        }

        public override bool CanAutoCancelAttack()
        {
            // Cancelling is refused while the owner is aiming.
            return !owner.isAiming;
        }

        public override bool SupportsChance()
        {
            return true;
        }

        private bool EquipItem(bool unsheath)
        {
            // The filter applies only when a list has entries. With both lists empty the
            // unfiltered overload is used, so the spell check in ItemFilter does not run either.
            if (baseItemDataFilterWhitelist.Count > 0 || baseItemDataFilterBlacklist.Count > 0)
            {
                rangedItem = owner.GetBestItem<IAIRangedItem>(true, ItemFilter);
            }
            else
            {
                rangedItem = owner.GetBestItem<IAIRangedItem>(true);
            }

            if (rangedItem == null)
            {
                // With no usable item the attack ends at once.
                OnAttackComplete();
                return false;
            }

            owner.AIEquipItem(rangedItem as EquipItem, unsheath);
            return true;
        }

        private bool ItemFilter(IAIRangedItem item)
        {
            BaseItem basItem = item as BaseItem;
            if (basItem == null)
            {
                return false;
            }

            // Spell items pass only if their spell data supports a ranged attack.
            if (basItem is SlateSpellItem && !((SlateSpellItem)basItem).itemData.spellData.Get().spellData.SupportsRangedAttack())
            {
                return false;
            }

            // The blacklist is checked first, so an item in both lists is rejected; an empty
            // whitelist accepts the rest.
            for (int i = 0; i < baseItemDataFilterBlacklist.Count; i++)
            {
                if (basItem.itemData.HasParentInChain(baseItemDataFilterBlacklist[i]))
                {
                    return false;
                }
            }

            if (baseItemDataFilterWhitelist.Count == 0)
            {
                return true;
            }

            for (int i = 0; i < baseItemDataFilterWhitelist.Count; i++)
            {
                if (basItem.itemData.HasParentInChain(baseItemDataFilterWhitelist[i]))
                {
                    return true;
                }
            }

            return false;
        }

        protected override void OnAttackComplete()
        {
            // Returns the owner to running with a stopped navigator before the base completion
            // callback fires.
            owner.DisableHeadLookat();
            owner.StartRun();
            owner.Navigator.SlowWhenNotFacingTarget = true;
            owner.Navigator.IsStopped = true;
            base.OnAttackComplete();
        }

        public override void Update()
        {

            // Without a target the attack only waits; it does not complete.
            if (targetCharacter == null)
            {
                return;
            }

            Vector3 postion = rangedItem.GetShootLocation();
            Vector3 aimTarget = targetCharacter.EyePosition;

            owner.SetHeadLookat(CharacterAvatar.LookAtMode.head, targetCharacter.EyePosition);
            if (rangedItem.GetAimDirection(postion, aimTarget, out Vector3 _))
            {
                owner.SetAimDirection(aimTarget);
            }
            else if (!hasStartedAttack)
            {
                strafeState.isMovingSide = false;
                movebackState.isMovingBack = false;
                MoveToTarget();
                return;
            }

            // Sight is tested against static and damageable layers; after the attack has started,
            // a blocked line no longer interrupts it.
            if (!CharacterAIUtility.InLineOfSight(owner, targetCharacter, GarratoGame.GetStaticAndDamagableLayers()))
            {
                if (!hasStartedAttack)
                {
                    strafeState.isMovingSide = false;
                    movebackState.isMovingBack = false;
                    MoveToTarget();
                    return;
                }
            }

            movebackState.Update(hasAttacked, owner, targetCharacter);
            strafeState.Update(hasAttacked, owner, targetCharacter);

            if (!strafeState.isMovingSide && !movebackState.isMovingBack)
            {
                owner.Navigator.IsStopped = true;
                owner.Navigator.SlowWhenNotFacingTarget = true;
            }

            // The turn result is ignored here, so shooting does not wait for the owner to face the
            // target.
            CharacterAIUtility.TurnTowardsTarget(owner, targetCharacter.transform.position, rotateSpeed, 0.01f);

            // startTime is taken on the first frame that reaches this point with aim and sight, so
            // the random delay counts from then, not from Init.
            if (!hasStartedAttack)
            {
                hasStartedAttack = true;
                startTime = Time.time;
            }

            if (!hasAttacked && startTime + nextMeleeDelay < Time.time)
            {
                owner.Voice.PlayVoice(CharacterVoices.CharacterVoice.attack, false);
                if (rangedItem == null && !EquipItem(true))
                {
                    return;
                }

                // The aim time is random between the item's aimTimeMin and aimTimeMax and is
                // passed to AIShoot.
                lastAimSpeed = UnityEngine.Random.Range(RangedItemBehavior.aimTimeMin, RangedItemBehavior.aimTimeMax);
                rangedItem.AIShoot(lastAimSpeed);
                hasAttacked = true;
            }

            // Example: delay 2, attackTime 0.5 and aim time 1 end the attack once the owner stands
            // still and more than 3.5 s have passed since startTime.
            if (hasAttacked && !strafeState.isMovingSide && !movebackState.isMovingBack && startTime + nextMeleeDelay + RangedItemBehavior.attackTime + lastAimSpeed < Time.time)
            {
                OnAttackComplete();
            }
        }

        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            IAIRangedItem item = null;
            if (baseItemDataFilterWhitelist.Count > 0 || baseItemDataFilterBlacklist.Count > 0)
            {
                item = npc.GetBestItem<IAIRangedItem>(true, ItemFilter);
            }
            else
            {
                item = npc.GetBestItem<IAIRangedItem>(true);
            }

            if (item == null)
            {
                return -1.0f;
            }

            // An AI value of -1 from the item rejects the attack, as a missing item does.
            float itemAIValue = item.GetAIValue(true);
            if (itemAIValue == -1.0f)
            {
                return -1.0f;
            }

            if (!CharacterAIUtility.InLineOfSight(npc, target))
            {
                // Without sight the cost is a scaled value rather than -1; Update then chases the
                // target until sight holds.
                return noLOSCostMultiplier / itemAIValue;
            }

            Vector3 postion = item.GetShootLocation();
            Vector3 aimTarget = target.EyePosition;

            if (!item.GetAimDirection(postion, aimTarget, out Vector3 _))
            {
                // When aiming fails, the cost grows with distance: distance 9, aiMeleeDistanceCost
                // 2 and AI value 3 give 9 / 3 / 2 / 3 = 0.5.
                return (Vector3.Distance(postion, aimTarget) / 3.0f) / RPGBalance.Instance.aiMeleeDistanceCost / itemAIValue;
            }

            return normalCostMultiplier / itemAIValue;
        }

        void MoveToTarget()
        {
            owner.StartRun();

            // Plays the pursue voice at most once per pursueVoiceDelay seconds.
            if (pursueVoiceTime + pursueVoiceDelay < Time.time)
            {
                pursueVoiceTime = Time.time;
                owner.Voice.PlayVoice(CharacterVoices.CharacterVoice.pursue, false);
            }

            Vector3 targetPosition = targetCharacter.transform.position;

            owner.Navigator.IsStopped = false;
            owner.Navigator.UpdateRotation = true;


            // Skips re-pathing while the target is within 0.2 of the last position sent. That
            // position is updated only when sampling succeeds, so a failed sample is retried on
            // the next frame.
            if (Vector3.Distance(targetCharacterPosition, targetPosition) < 0.2f)
            {
                return;
            }

            if (owner.Navigator.SamplePosition(targetPosition, float.PositiveInfinity, out NavigatorHit hit))
            {
                owner.Navigator.SetDestination(hit.position);
                targetCharacterPosition = targetPosition;
            }
        }
    }
}
