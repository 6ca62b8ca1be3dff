/*
 * Quest objective condition that marks its objective succeeded once the player's inventory holds
 * at least the target count of an item. Initialize stores the quest and objective and subscribes
 * to pickup messages, and Uninitialize unsubscribes. The check runs only when a pickup happens, so
 * items held beforehand count only at the next pickup.
 */
using Garrato.Reflection;
using UnityEngine;
using Garrato.Nodes;
using System;

namespace Garrato.Questing
{
    /// <summary>
    /// Objective that succeeds once the player holds enough of the target item.
    /// </summary>
    public class CollectItemObjectiveCondition
    {
        public Garrato.Item.CountedItemData target;

        private QuestObjective questObjective;
        private QuestInstance questInstance;

        public virtual void Initialize(QuestInstance questInstance, QuestObjective questObjective)
        {
            this.questInstance = questInstance;
            this.questObjective = questObjective;

            // Register for messages
            MessagingSystem.AddListener<ItemPickupMessage>(new Action<CharacterBase, ItemPickup>(OnItemPickup));
        }

        public virtual void Uninitialize()
        {
            // Remove listening for messages
            MessagingSystem.RemoveListener<ItemPickupMessage>(new Action<CharacterBase, ItemPickup>(OnItemPickup));
        }

        public virtual string GetTitle()
        {
            return $"Collect {target.count} {target.item.GetItemName()}";
        }

        private void OnItemPickup(CharacterBase interactor, ItemPickup item)
        {
            QuestState curState = questInstance.GetObjectiveState(this.questObjective);

            // A resolved objective is left unchanged by later pickups.
            if (curState == QuestState.failed || curState == QuestState.succeeded)
                return;

            // The whole player stack is checked rather than the picked-up item, so any pickup can
            // complete the objective.
            if (interactor != PlayerCharacter.instance) return;

            ItemStack stack = interactor.Inventory.GetStack(target.item);

            // A null stack means none are held; with a count of 3, a stack of 3 passes and a stack
            // of 2 does not.
            if (stack != null && stack.Count >= target.count)
            {
                // We don't care about any earlier condition states at this point
                this.questInstance.SetObjectiveState(this.questObjective, QuestState.succeeded, true);
            }
        }
    }
}
