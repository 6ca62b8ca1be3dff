/*
 * Decides whether an item passes by walking its item data's parent chain. Any blacklisted ancestor
 * rejects it, and a non-empty whitelist requires at least one whitelisted ancestor.
 * GetMatchingItems runs this check on each stack of an inventory and returns the passing stacks in
 * inventory order.
 */
using Garrato.Item;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class ItemFilter
    {
        public List<ItemData> blacklistItemDatas;
        public List<ItemData> whitelistItemData;
        
        public List<ItemStack> GetMatchingItems(Inventory inventory)
        {
            List<ItemStack> result = new List<ItemStack>();

            foreach (var stack in inventory.Stacks)
            {
                if (PassesItemCheck(stack.Item))
                {
                    result.Add(stack);
                }
            }

            return result;
        }

        public bool PassesItemCheck(BaseItem weapon)
        {
            // A null item fails as soon as either list has entries; with both lists empty neither
            // loop runs, so every item passes, null included.
            if (blacklistItemDatas.Count > 0 || whitelistItemData.Count > 0)
            {
                if (weapon == null)
                {
                    return false;
                }
            }

            for (int i = 0; i < blacklistItemDatas.Count; i++)
            {
                if (weapon.itemData.HasParentInChain(blacklistItemDatas[i]))
                {
                    return false;
                }
            }

            // The blacklist wins: an item with both a blacklisted and a whitelisted ancestor was
            // already rejected above.
            if (whitelistItemData.Count > 0)
            {
                bool passesCheck = false;
                for (int i = 0; i < whitelistItemData.Count; i++)
                {
                    if (weapon.itemData.HasParentInChain(whitelistItemData[i]))
                    {
                        passesCheck = true;
                        break;
                    }
                }

                if (!passesCheck)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
