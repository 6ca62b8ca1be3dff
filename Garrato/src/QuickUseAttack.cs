/*
 * Uses an NPC's best quick-use item. Init picks it through ItemFilter and records the start time.
 * Update triggers the quick use after startDelay, and completion waits both for the item's
 * callback and for completedDelay to pass. GetCost ranks the same item by its AI value and returns
 * -1 when the quick-slot controller refuses the cast.
 */
using System;
using System.Collections.Generic;
using Garrato.Item;
using UnityEngine;
namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/AI/Attacks/Quick Use Attack")]
    public class QuickUseAttack : CharacterAttack
    {
        [Header("Filter")]
        public List<ItemData> baseItemDataFilterBlacklist;
        public List<ItemData> baseItemDataFilterWhitelist;
        public float startDelay;
        public float completedDelay;
        public float costMultiplier = 1;

        private BaseItem item;
        private float startedTime;
        private bool hasTriggered;
        /// <summary>
        /// Set only by the item's callback, so an item that never calls back keeps the attack
        /// running.
        /// </summary>
        private bool quickUseCompleted;

        public override void Init(NonPlayerCharacter owner, Action OnAttackComplete)
        {
            base.Init(owner, OnAttackComplete);
            owner.DisableHeadLookat();
            item = GetBestItem(owner);
            startedTime = Time.time;
        }

        public override void Update()
        {
            if (item == null)
            {
                OnAttackComplete();
                return;
            }
            // e.g. startDelay 0.5 and completedDelay 1 trigger after 0.5 s and complete after 1.5
            // s at the earliest, or later if the callback is slower.
            if (!hasTriggered && Time.time > startedTime + startDelay)
            {
                hasTriggered = true;
                (item as IQuickslotItem).TriggerQuickUse(OnQuickComplete);
            }
            else if (hasTriggered && quickUseCompleted && Time.time > startedTime + startDelay + completedDelay)
            {
                OnAttackComplete();
            }
        }

        private void OnQuickComplete()
        {
            quickUseCompleted = true;
            // The quick-slot controller is notified only after the item reports completion.
            owner.QuickSlotController.OnNPCQuickCast(item);
        }

        private BaseItem GetBestItem(NonPlayerCharacter npc)
        {
            return npc.GetBestItem(false, ItemFilter);
        }

        private bool ItemFilter(IAIItem item)
        {
            BaseItem bItem = item as BaseItem;
            if (bItem == null)
            {
                return false;
            }
            // Items that are currently equipped are excluded.
            if ((bItem as EquipItem)?.equipped ?? false)
            {
                return false;
            }
            if (bItem is IQuickslotItem == false || !((IQuickslotItem)bItem).EnableQuickUse(false))
            {
                return false;
            }
            // Ranged AI items are excluded.
            if (bItem is IAIRangedItem)
            {
                return false;
            }
            // Blacklist and whitelist filtering
            for (int i = 0; i < baseItemDataFilterBlacklist.Count; i++)
            {
                // A blacklist match rejects the item even when it also matches the whitelist.
                if (bItem.itemData.HasParentInChain(baseItemDataFilterBlacklist[i]))
                {
                    return false;
                }
            }

            // An empty whitelist accepts every item that got past the blacklist.
            if (baseItemDataFilterWhitelist.Count == 0)
            {
                return true;
            }
            for (int i = 0; i < baseItemDataFilterWhitelist.Count; i++)
            {
                if (bItem.itemData.HasParentInChain(baseItemDataFilterWhitelist[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public override float GetCost(NonPlayerCharacter npc, CharacterBase target)
        {
            var bestItem = GetBestItem(npc);
            if (bestItem == null)
            {
                return -1;
            }
            // -1 also when the controller will not allow this item to be cast.
            if (!npc.QuickSlotController.CanNPCQuickCast(bestItem))
            {
                return -1;
            }

            // e.g. costMultiplier 1 and an AI value of 4 give 0.25.
            return costMultiplier / ((IAIItem)bestItem).GetAIValue(false);
        }
    }
}
