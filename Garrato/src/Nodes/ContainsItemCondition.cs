/*
 * A condition that passes when the resolved character's inventory holds either one item in a given
 * count, or every entry of an item list asset resolved for the character's level. It fails when
 * the character cannot be resolved, the item is null, the count is not positive, or the list is
 * null. The info property builds the short summary shown for the condition.
 */
using System;
using System.Collections.Generic;
using Garrato.Item;
using Garrato.Questing;
using ParadoxNotion.Design;
using NodeCanvas.Framework;

namespace Garrato.Nodes
{
    [Category("Character"), Name("Item Check")]
    public class ContainsItemCondition : ConditionTask
    {
        public bool isSingleItem = true;

        [ShowIf("isSingleItem", 1)]
        public ItemData singleItem;

        [ShowIf("isSingleItem", 1)]
        public int singleItemCount;

        [ShowIf("isSingleItem", 0)]
        public ItemListAsset itemList;

        public CharacterGraphRef character = new CharacterGraphRef();

        protected override string info
        {
            get
            {
                if (isSingleItem)
                {
                    if (singleItem == null)
                        return "Missing Item Data";

                    // Shows the count and then the item name, for example "3 " followed by the
                    // name.
                    return singleItemCount.ToString() + " " + singleItem.itemName.Get();
                }
                else
                {
                    if (itemList == null)
                        return "Missing Item List";

                    // The "ilist_" prefix is removed from the asset name. An asset named
                    // "ilist_rewards" shows as "List rewards".
                    return "List " + itemList.name.Replace("ilist_", "");
                }
            }
        }

        protected override bool OnCheck()
        {
            var character = this.character.GetCharacter(this);
            if (character == null)
                return false;

            if (isSingleItem)
            {
                if (singleItem == null || singleItemCount <= 0)
                    return false;

                // The last argument is fixed to false here, where ContainsItemNode passes its
                // passesIfParent field instead.
                return character.Inventory.ContainsItemData(singleItem, singleItemCount, false);
            }
            else
            {
                if (itemList == null)
                    return false;

                var items = itemList.GetCountedItems(character.Stats.Level).list;

                // Every entry must be present. The first missing entry fails the check.
                for (int i = 0; i < items.Count; i++)
                {
                    if (!character.Inventory.ContainsItemData(items[i].item, items[i].count, false))
                        return false;

                }
            }

            // This point is reached after a passing single-item check or after a full list loop,
            // so an empty resolved list passes.
            return true;
        }
    }
}
