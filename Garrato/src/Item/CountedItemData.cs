/*
 * Describes a stack of items (an item definition, a count and an optional leveled enchantment) and
 * turns it into runtime item objects. CountedItemDataList bundles several stacks and expands them
 * into one flat list by calling each stack's CreateItemInstances in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    [System.Serializable]
    public class CountedItemData
    {
        public ItemData item;
        public int count;
        public bool showEnchantment;
        public LeveledEnchantmentData enchantment;

        public CountedItemData() { }
        public CountedItemData(CountedItemData itemData)
        {
            item = itemData.item;
            count = itemData.count;
            enchantment = itemData.enchantment;
        }
        public CountedItemData(ItemData item, int count)
        {
            this.item = item;
            this.count = count;
        }
        public CountedItemData(ItemData item, int count, LeveledEnchantmentData enchantment)
        {
            this.item = item;
            this.count = count;
            this.enchantment = enchantment;
        }

        public override string ToString()
        {
            return item.itemName.Get() + ":" + count;
        }

        /// <summary>
        /// Builds count separate instances, and each one is enchanted on its own when it is an
        /// EquipItem and the enchantment has an asset. For example, count 3 gives three distinct
        /// objects, while a count of 0 or less gives an empty list.
        /// </summary>
        public List<BaseItem> CreateItemInstances()
        {
            if (!item)
                return new List<BaseItem>();

            List<BaseItem> list = new List<BaseItem>();
            for(int i = 0; i < count; i++) {
                BaseItem it = ItemData.CreateItemInstance(item);

                if(it is EquipItem equipItem && enchantment!=null && enchantment.enchantment)
                {
                    equipItem.AddEnchantment(enchantment.enchantment, enchantment.level);
                }

                list.Add(it);
            }

            return list;
        }
        /// <summary>
        /// Only grabs the first element of count
        /// </summary>
        public BaseItem CreateSingleItemInstance()
        {
            // Ignores count and returns null, not an empty result, when no item is assigned, so
            // callers must check the result.
            if (!item)
                return null;

            BaseItem baseItem = ItemData.CreateItemInstance(item);
            if (baseItem is EquipItem equipItem && enchantment != null && enchantment.enchantment)
            {
                equipItem.AddEnchantment(enchantment.enchantment, enchantment.level);
            }

            return baseItem;
        }
    }

    [System.Serializable]
    public struct CountedItemDataList
    {
        public List<CountedItemData> list;

        /// <summary>
        /// The new list holds the same stack objects, so adding or removing stacks leaves the
        /// source list alone, but editing a stack's count shows through both.
        /// </summary>
        public CountedItemDataList(CountedItemDataList countedItemDataList)
        {
            if (countedItemDataList.list != null)
                list = new List<CountedItemData>(countedItemDataList.list);
            else
                list = new List<CountedItemData>();
        }
        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes through either
        /// reference are visible to both. A null argument becomes an empty list.
        /// </summary>
        public CountedItemDataList(List<CountedItemData> itemDatas)
        {
            if (itemDatas != null)
                list = itemDatas;
            else
                list = new List<CountedItemData>();
        }
        public CountedItemDataList(CountedItemData itemData)
        {
            if (itemData != null)
                list = new List<CountedItemData>() { itemData };
            else
                list = new List<CountedItemData>();
        }

        /// <summary>
        /// A default-constructed struct has a null list, hence the guard. Stacks without an item
        /// add nothing.
        /// </summary>
        public List<BaseItem> CreateItemInstances()
        {
            List<BaseItem> returnList = new List<BaseItem> ();
            if (list == null)
                return returnList;

            foreach (var item in list)
            {
                returnList.AddRange(item.CreateItemInstances());
            }
            return returnList;
        }
    }
}
