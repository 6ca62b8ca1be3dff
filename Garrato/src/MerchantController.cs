/*
 * Keeps a non-player character's merchant stock and gold, and converts them to and from a
 * serializable state. CreateState builds a fresh inventory and gold amount and stamps both refill
 * dates with the current date. LoadState restores the saved values, but when the reason is Loading
 * it refills whichever of items or gold has passed its refill interval, replacing that saved value
 * and its date. The constructor only stores the character, so CreateState or LoadState must run
 * before SaveState reads the inventory.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Garrato.Item;

namespace Garrato
{
    /// <summary>
    /// A field to handle state about some character's merchant-ness.
    /// </summary>
    public class MerchantController
    {
        public Inventory inventory;
        public int goldCount;

        /// <summary>
        /// These hold TimeManager's currentDate cast to float and are compared against the day
        /// intervals in RPGBalance.
        /// </summary>
        public float lastRefillItemsDate;
        public float lastRefillGoldDate;

        /// <summary>
        /// SaveState and LoadState fill and read this snapshot field for field.
        /// </summary>
        [Serializable]
        public class MerchantControllerState
        {
            public Inventory.InventoryState inventoryState;
            public int goldCount;

            public float lastRefillItemsDate;
            public float lastRefillGoldDate;
        }

        private NonPlayerCharacter character;

        public MerchantController(NonPlayerCharacter character)
        {
            this.character = character;
        }

        public void CreateState()
        {
            inventory = new Inventory(character);
            FillInventory();
            FillGold();

            lastRefillItemsDate = (float)TimeManager.Instance.currentDate;
            lastRefillGoldDate = (float)TimeManager.Instance.currentDate;
        }

        public void LoadState(MerchantControllerState state, SaveReason reason)
        {
            lastRefillItemsDate = state.lastRefillItemsDate;
            lastRefillGoldDate = state.lastRefillGoldDate;

            // The inventory is rebuilt empty, so saved items return only through the LoadState
            // call below when no refill happened.
            inventory = new Inventory(character);
            bool goldRefilled = false;
            bool itemsRefilled = false;
            if (reason == SaveReason.Loading)
            {
                // Example: last refill at 10, interval 7, current date 17 gives 17 <= 17, so a
                // refill happens; at 16.5 it does not.
                if (lastRefillItemsDate + RPGBalance.Instance.merchantItemRefillDays <= (float)TimeManager.Instance.currentDate)
                {
                    FillInventory();
                    itemsRefilled = true;

                    lastRefillItemsDate = (float)TimeManager.Instance.currentDate;
                }

                if ((lastRefillGoldDate + RPGBalance.Instance.merchantGoldRefillDays <= (float)TimeManager.Instance.currentDate))
                {
                    FillGold();
                    goldRefilled = true;
                    lastRefillGoldDate = (float)TimeManager.Instance.currentDate;
                }
            }

            // Refilled stock replaces the saved inventory instead of merging with it, and refilled
            // gold replaces the saved count in the same way.
            if (!itemsRefilled)
            {
                inventory.LoadState(state.inventoryState);
            }

            if (!goldRefilled)
            {
                goldCount = state.goldCount;
            }
        }

        public MerchantControllerState SaveState(SaveReason reason)
        {
            return new MerchantControllerState()
            {
                inventoryState = inventory.SaveState(),
                goldCount = goldCount,

                lastRefillItemsDate = lastRefillItemsDate,
                lastRefillGoldDate = lastRefillGoldDate
            };
        }

        private void FillGold()
        {
            // Gold is the merchantGold count evaluated at the character's level and truncated by
            // the int cast, so 42.9 becomes 42. If Get returns null, the result is 0.
            goldCount = (int)(character.characterData.merchantGold.Get()?.count.GetFloat(character.Stats.Level) ?? 0f);
        }

        private void FillInventory()
        {
            // The stock comes from the merchant item lists resolved for the character's level,
            // with merchantAdditionalItems appended. The combined list is then turned into
            // instances and added one by one.
            CountedItemDataList list = ItemListAsset.GetItems(character.characterData.merchantItemLists.Get(), new ItemListRequester(character.Stats.Level));
            list.list.AddRange(character.characterData.merchantAdditionalItems.Get());

            foreach (BaseItem item in list.CreateItemInstances())
            {
                inventory.AddItem(item, true, true);
            }
        }


    }
}
