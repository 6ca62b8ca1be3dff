/*
 * Runs one ranged quick-slot use by an NPC as an AI attack. Init picks an item through ItemFilter
 * and starts the clock. Update turns the owner toward the target, fires the quick use once
 * startDelay has passed, and ends the attack after the item's completion callback has arrived and
 * completedDelay has also run out. GetCost repeats the item choice on its own and adds
 * EnableRanged, quick-cast, sight and aim checks before scoring.
 */
using Garrato.Avatar;
using Garrato.Item;
using System;
using System.Collections.Generic;
using UnityEngine;
using Garrato.AI;

namespace Garrato 
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Quick Use Ranged Attack")]
    public class QuickUseRangedAttack : CharacterAttack
    {
        /// <summary>
        /// Both are passed to TurnTowardsTarget on each Update, and the attack does nothing else
        /// until that call reports success.
        /// </summary>
        public float aimSpeed = 200.0f;
        public float aimAngleDistance = 1.0f;

        [Header("Filter")]
        public List<ItemData> baseItemDataFilterBlacklist;
        public List<ItemData> baseItemDataFilterWhitelist;

        public float costMultiplier = 1.0f;

        /// <summary>
        /// Both delays count from startedTime, which Init sets, not from the moment the owner first
        /// faces the target.
        /// </summary>
        public float startDelay;
        public float completedDelay;

        /// <summary>
        /// Chosen once in Init; a null item makes the first Update end the attack.
        /// </summary>
        BaseItem item;

        float startedTime;
        bool hasTriggered;
        /// <summary>
        /// Set by OnQuickComplete, the callback handed to TriggerQuickUse.
        /// </summary>
        bool quickUseCompleted;


        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);
            owner.DisableHeadLookat();
            startedTime = Time.time;

            item = GetBestItem(owner);
        }

        protected override void OnAttackComplete()
        {
            base.OnAttackComplete();
            owner.DisableHeadLookat();
        }

        public override bool CanAutoCancelAttack()
        {
            return false;
        }

        public override void Update()
        {
            if (item == null || targetCharacter == null)
            {
                OnAttackComplete();
                return;
            }

            // This check runs every frame, also after the trigger, so completion waits while the
            // owner turns back toward a moving target.
            if (!CharacterAIUtility.TurnTowardsTarget(owner, targetCharacter.transform.position, aimSpeed, aimAngleDistance))
            {
                return;
            }

            // hasTriggered makes this fire only once. The aim direction is set only when
            // GetAimDirection succeeds, but the quick use triggers either way.
            if (!hasTriggered && Time.time > startedTime + startDelay)
            {
                Vector3 postion = (item as IAIRangedItem).GetShootLocation();
                Vector3 aimTarget = targetCharacter.EyePosition;

                if ((item as IAIRangedItem).GetAimDirection(postion, aimTarget, out Vector3 _))
                {
                    owner.SetAimDirection(aimTarget);
                }

                owner.SetHeadLookat(CharacterAvatar.LookAtMode.head, targetCharacter.EyePosition);
                hasTriggered = true;
                (item as IQuickslotItem).TriggerQuickUse(OnQuickComplete);
                return;
            }

            // Example: startDelay 0.5 and completedDelay 1 give an earliest end 1.5 s after Init,
            // and only once quickUseCompleted is true.
            if (hasTriggered && quickUseCompleted && Time.time > startedTime + startDelay + completedDelay)
            {
                OnAttackComplete();
            }
        }

        private void OnQuickComplete()
        {
            quickUseCompleted = true;
            owner.QuickSlotController.OnNPCQuickCast(item);
        }

        BaseItem GetBestItem(NonPlayerCharacter npc)
        {
            return npc.GetBestItem(false, ItemFilter);
        }

        private bool ItemFilter(IAIItem item)
        {
            BaseItem basItem = item as BaseItem;
            if (basItem == null)
            {
                return false;
            }

            // Items that are currently equipped are skipped; an item that is not an EquipItem
            // counts as not equipped.
            if ((basItem as EquipItem)?.equipped ?? false)
            {
                return false;
            }

            IQuickslotItem qi = basItem as IQuickslotItem;
            if (qi == null || !qi.EnableQuickUse(false) || !(qi is IAIRangedItem))
            {
                return false;
            }

            // The blacklist is checked first, so an item matched by both lists is rejected; an
            // empty whitelist then accepts everything left.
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

        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            BaseItem item = GetBestItem(npc);
            if (item == null)
            {
                // -1 is the rejection value for each failed check below.
                return -1.0f;
            }

            if ((item as IAIRangedItem).EnableRanged() == false)
            {
                return -1.0f;
            }

            if (npc.QuickSlotController.CanNPCQuickCast(item) == false)
            {
                return -1.0f;
            }

            if (!CharacterAIUtility.InLineOfSight(npc, target))
            {
                return -1.0f;
            }

            Vector3 postion = (item as IAIRangedItem).GetShootLocation();
            Vector3 aimTarget = target.EyePosition;

            if (!(item as IAIRangedItem).GetAimDirection(postion, aimTarget, out Vector3 _))
            {
                return -1.0f;
            }

            // A higher AI value gives a lower cost: multiplier 1 and AI value 4 give 0.25.
            return costMultiplier / (item as IAIItem).GetAIValue(false);
        }
    }
}
