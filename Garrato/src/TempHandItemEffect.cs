/*
 * A status effect that gives the target character a temporary primary hand item. CreateState
 * instantiates the item, adds it to the inventory, equips it in empty slots and unsheathes it one
 * frame later. Unequipping that item or finishing a sheath removes the status effect. Remove
 * unhooks those events and takes the item back out of the inventory.
 */
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class TempHandItemEffect : Effect
    {
        [SerializeField]
        protected Item.PrimaryHandItemData item;

        private Item.PrimaryHandItem instancedItem;

        public override void CreateState()
        {
            // With no target character or no item data, nothing is created and instancedItem stays
            // null.
            if (TargetCharacter == null || item == null) return;

            instancedItem = Item.ItemData.CreateItemInstance(item) as Item.PrimaryHandItem;

            if (TargetCharacter.Inventory.AddItem(instancedItem, true, true))
            {
                TargetCharacter.EquipItem(instancedItem.GetEmptySlotList(true), instancedItem, true);

                // The unsheath runs in a frame coroutine, so it happens a frame after EquipItem
                // and not in the same call.
                Utility.CoroutineManager.RunFrameCoroutine(() =>
                {
                    instancedItem.stateHandler.UnSheath();
                });

                // Event handlers are attached only when the inventory accepted the item.
                TargetCharacter.OnUnEquip += OnUnEquip;
                instancedItem.stateHandler.OnSheathCompletedEvent += OnSheathEvent;
            }
        }

        public override void Remove()
        {
            if (instancedItem.stateHandler != null)
            {
                instancedItem.stateHandler.OnSheathCompletedEvent -= OnSheathEvent;
            }
            TargetCharacter.OnUnEquip -= OnUnEquip;
            TargetCharacter.Inventory.RemoveItem(instancedItem, 1);
        }

        public override void Update()
        {
            
        }

        /// <summary>
        /// This effect reports no AI value for any type.
        /// </summary>
        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0;
        }

        /// <summary>
        /// Unequip events for any other item are ignored.
        /// </summary>
        private void OnUnEquip(Item.BaseItem item)
        {
            if (item != instancedItem) return;

            TargetCharacter.RemoveEffect(statusEffectInstance);
        }

        private void OnSheathEvent()
        {
            TargetCharacter.RemoveEffect(statusEffectInstance);
        }
    }
}
