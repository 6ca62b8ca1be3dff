/*
 * Extends the inventory list for a merchant exchange: items the user moves are held in two pending
 * inventories, tradeAddedItems and tradeRemovedItems, instead of being transferred at once. Prices
 * come from CalculateItemValue, which needs the merchant set through SetMerchantCharacters before
 * any value is computed. GetGold, GetGoldTrade and GetWeight fold the pending stacks into the
 * owner's gold and carry weight. UpdateInventory shows the inventory's own stacks minus pending
 * removals in the main list, and pending additions in otherInventoryList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Animancer;
using Garrato.Item;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Pathfinding;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Garrato.UI
{
    public class InventoryTradeUI : InventoryUI
    {
        /// <summary>
        /// Parent for the slots of pending additions; its children are cleared on the first Init
        /// and refilled by every UpdateInventory.
        /// </summary>
        public Transform otherInventoryList;

        /// <summary>
        /// Pending stacks moving into and out of the shown inventory; both are recreated on every
        /// Init, so reopening the panel drops any unfinished trade.
        /// </summary>
        public Inventory tradeAddedItems;
        public Inventory tradeRemovedItems;

        public Color negativeColor;
        public Color defaultColor;

        /// <summary>
        /// Read by Init to assign ownership of the pending inventories and by CalculateItemValue
        /// for pricing, so SetMerchantCharacters should run before Init.
        /// </summary>
        private CharacterBase sellerNPC;
        public override void Init(Inventory inventory, string inventoryName = null, Func<ItemStack, bool> hideItemFunc = null)
        {
            tradeAddedItems = new Inventory();
            tradeRemovedItems = new Inventory();
            // Ownership mirrors which side is shown: when the merchant's inventory is displayed,
            // additions belong to the merchant and removals to the player; otherwise the roles
            // swap.
            if (sellerNPC == inventory.OwnerChar)
            {
                tradeAddedItems.SetOwnerCharacter(sellerNPC);
                tradeRemovedItems.SetOwnerCharacter(PlayerCharacter.instance);
            }
            else
            {
                tradeAddedItems.SetOwnerCharacter(PlayerCharacter.instance);
                tradeRemovedItems.SetOwnerCharacter(sellerNPC);
            }

            // Checked before base.Init, which sets initiated, so the other list is emptied only on
            // the first call, in the same pass in which the base clears its own list.
            if (!initiated)
            {
                foreach (Transform slot in otherInventoryList)
                {
                    Destroy(slot.gameObject);
                }
            }

            base.Init(inventory, inventoryName, hideItemFunc);
        }

        /// <summary>
        /// Replaces the base options entirely with one primary-click action, labelled by whether
        /// the shown inventory is the player's.
        /// </summary>
        public override InputPanelContext GetItemContext(BaseItem item)
        {
            var context =  new InputPanelContext();
            var isPlayer = inventory.OwnerChar == PlayerCharacter.instance;
            context.options.Add(new InputPanelContext.InputPanelOption()
            {
                keyId = "mousePrimary",
                text = isPlayer ? "Sell Item" : "Buy Item"
            });
            return context;
        }

        public void SetMerchantCharacters(CharacterBase npc)
        {
            sellerNPC = npc;
        }

        public override ItemValue CalculateItemValue(BaseItem item)
        {
            // With no merchant set, the result is a default ItemValue with value 0.
            if (sellerNPC == null)
            {
                Debug.LogError("InventoryTradeUI must have 'SetSellerNPC' run"); 
                return new ItemValue();
            }
            var itemValue = new ItemValue();
            var rpgBalance = RPGBalance.Instance;
            var speechSkillLevel = PlayerCharacter.instance.Stats.skills.stats[CoreStats.speech].Value;
            var canTradeItem = true;
            // With no merchant categories configured every item is tradeable; otherwise the item
            // must pass at least one category filter.
            if (sellerNPC.characterData.merchantCategories != null && sellerNPC.characterData.merchantCategories.Get().Count > 0)
            {
                canTradeItem = false;
                foreach (var category in sellerNPC.characterData.merchantCategories.Get())
                {
                    if (category.filter.PassesItemCheck(item))
                    {
                        canTradeItem = true;
                        break;
                    }
                }
            }

            var multi = 1f;
            // An item counts as a pending addition when tradeAddedItems holds this instance;
            // together with whose inventory is shown, this picks the price branch.
            var buying = tradeAddedItems.ContainsItemInstance(item, 1);
            // Takes the merchantBuyValueMult branch for an item in the player's inventory that is
            // not pending, or for a pending addition while another character's inventory is shown.
            if ((inventory.OwnerChar == PlayerCharacter.instance && !buying) ||(inventory.OwnerChar != PlayerCharacter.instance && buying))
            {
                // Speech scales the multiplier up in proportion to itself: buyMult 0.5, speechMult
                // 1 and speech 20 give 0.5 + 0.2 × 0.5 = 0.6, so an item worth 125 is valued at
                // 75.
                multi = rpgBalance.merchantBuyValueMult + (((rpgBalance.merchantSpeechSkillMult * speechSkillLevel) / 100f) * rpgBalance.merchantBuyValueMult);
                if (!canTradeItem)
                {
                    // Items outside the merchant's categories carry the unsupported multiplier
                    // both in the returned data and in the price.
                    itemValue.positive = false;
                    itemValue.multiplier = rpgBalance.merchantUnsupportedBuyMult;
                    multi *= rpgBalance.merchantUnsupportedBuyMult;
                }
            } else
            {
                // Speech moves the multiplier from merchantSellValueMult toward 1: sellMult 2,
                // speechMult 1 and speech 20 give 2 + 0.2 × (1 − 2) = 1.8, and a speech term of
                // 100 gives exactly 1.
                multi = rpgBalance.merchantSellValueMult + (((rpgBalance.merchantSpeechSkillMult * speechSkillLevel) / 100f) * (1f - rpgBalance.merchantSellValueMult));
                if (!canTradeItem)
                {
                    itemValue.positive = false;
                    itemValue.multiplier = rpgBalance.merchantUnsupportedSellMult;
                    multi *= rpgBalance.merchantUnsupportedSellMult;
                }
            }
            // Mathf.RoundToInt sends halves to the nearest even integer, so 2.5 becomes 2.
            itemValue.value = Mathf.RoundToInt(item.GetFullItemMoneyValue() * multi);
            return itemValue;
        }

        /// <summary>
        /// Prices one item of the stack; callers multiply by the stack count themselves.
        /// </summary>
        public override ItemValue CalculateItemValue(ItemStack stack)
        {
            return CalculateItemValue(stack.Item);
        }

        public void AddItemToList(List<BaseItem> list, BaseItem item)
        {
            BaseItem copy = item.Copy();
            list.Add(copy);
        }

        /// <summary>
        /// Gold left after the pending trade: an NPC owner uses its merchant gold count instead of
        /// Money, and the net trade value is subtracted.
        /// </summary>
        public int GetGold()
        {
            var gold = inventory.OwnerChar.Money;
            if (inventory.OwnerChar is NonPlayerCharacter npc)
            {
                gold = npc.merchantController.goldCount;
            }

            gold -= GetGoldTrade();
            return gold;
        }

        /// <summary>
        /// Net value of the pending stacks, unit value times count: two added items at 30 and one
        /// removed at 20 give 60 − 20 = 40, which GetGold subtracts from the owner's gold.
        /// </summary>
        public int GetGoldTrade()
        {
            var gold = 0;
            foreach (var item in tradeAddedItems.Stacks)
            {
                gold += CalculateItemValue(item).value * (item.Count);
            }
            foreach (var item in tradeRemovedItems.Stacks)
            {
                gold -= CalculateItemValue(item).value * (item.Count);
            }

            return gold;
        }

        /// <summary>
        /// Projected carry weight of the shown inventory once the pending stacks are applied.
        /// </summary>
        public float GetWeight()
        {
            var weight = inventory.inventoryWeight;
            foreach (var stack in tradeAddedItems.Stacks)
            {
                weight += stack.Item.GetFullItemWeight() * stack.Count;
            }
            foreach (var stack in tradeRemovedItems.Stacks)
            {
                weight -= stack.Item.GetFullItemWeight() * stack.Count;
            }

            return weight;
        }

        /// <summary>
        /// Unlike the base version, sorting here honours currentColumnReversed.
        /// </summary>
        public override void UpdateInventory()
        {
            UpdateCategoryButtons();
            UpdateColumnButtons();
            ClearInventoryList();
            inventory.Sort(currentColumns[currentColumn], currentColumnReversed);
            foreach (var stack in inventory.GetStacksInCategory(currentCategory))
            {
                if (stack.Item.AllowRemoval() || !hideNonRemovableItems)
                {
                    var stackable = stack.Item.itemData.stackable.Get();
                    var count = stack.Count;
                    // Stacks pending removal are matched by item reference and subtracted, and the
                    // remainder is passed as the slot's count override: a stack of 5 with 2
                    // pending shows 3, and a fully pending stack is not drawn.
                    foreach (var removedStack in tradeRemovedItems.Stacks)
                    {
                        if (removedStack.Item == stack.Item)
                        {
                            count -= removedStack.Count;
                        }
                    }

                    if (count > 0)
                    {
                        GenNew(stack, inventoryList.transform, count);
                    }
                }
            }

            // Pending additions go to the other list with fakeCount -1, the same as GenNew's
            // default, so they keep their own count.
            foreach (var stack in tradeAddedItems.Stacks)
            {
                if (stack.Item.AllowRemoval() || !hideNonRemovableItems)
                {
                    GenNew(stack, otherInventoryList, -1);
                }
            }

            if (moneyText != null)
            {
                // Shows the owner's current gold without the pending trade; GetGold gives the
                // adjusted figure.
                var money = inventory.OwnerChar.Money;
                if (inventory.OwnerChar is NonPlayerCharacter npc)
                {
                    money = npc.merchantController.goldCount;
                }
                moneyText.text = money.ToString();
            }
            if (weightText != null)
            {
                if (inventory.OwnerChar != null)
                {
                    // Weight is rounded up and the limit down, so a projected 10.2 against a limit
                    // of 50.9 reads 11/50.
                    weightText.text = Mathf.CeilToInt(GetWeight()) + "/" +
                        Mathf.FloorToInt(inventory.OwnerChar.Stats.GetMaxCarryWeight());
                }
                else
                {
                    weightText.text = "";
                }
            }
        }
    }
}
