/*
 * Generates loot from configured tables. Each ItemListAsset holds item groups that pick weighted
 * entries into CountedItemData stacks, then decorates those stacks with enchantments rolled from
 * its own EnchantmentGroup. Enchanting runs only after all groups have produced their items,
 * either as one roll shared by every stack or as a separate roll per stack, each gated by
 * noEnchantmentChance. The static GetItems overloads run several assets for one ItemListRequester,
 * whose level drives entry weights, and concatenate the results. Test runs the whole pipeline from
 * inspector values, merges and logs the outcome and, in play mode, hands the items to the player.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Garrato.Item
{
    [CreateAssetMenu(menuName = "Garrato/Item/Item List Asset")]
    public class ItemListAsset : ScriptableObject
    {
        public List<ItemGroup> itemGroups = new List<ItemGroup>();

        [Tooltip("Clears previous enchantments before applying these new ones. If enchantment list is empty, will simply remain clear.")]
        public bool overrideEnchantments;
        [Tooltip("Apply duplicate enchantment to all selected items")]
        public bool sameEnchantmentForAllItems;
        [Tooltip("If true, will skip any enchantments that do not pass the item filter")]
        public bool rerollUntilPassFilter;
        /// <summary>
        /// Chance of skipping the enchantment roll. A roll happens when Random.value is at least
        /// this value, so 0 always rolls and 0.25 skips about a quarter of the time.
        /// </summary>
        [Range(0,1)]
        public float noEnchantmentChance;

        public EnchantmentGroup enchantmentGroup = new EnchantmentGroup();

        /// <summary>
        /// testLevel and testGrabCount are read only by Test: the level for the requester and how
        /// many times to generate.
        /// </summary>
        [Space(20)]
        [Header("Testing")]
        public int testLevel = 1;
        public int testGrabCount = 1;

        public void Test()
        {
            var items = new List<CountedItemData>();
            for (int i = 0; i < testGrabCount; i++)
            {
                items.AddRange(
                ItemListAsset.GetItems(new List<ItemListAsset> { this }, new ItemListRequester(testLevel)).list
                );
            }

            var combinedList = new List<CountedItemData>();
            
            foreach (var item in items)
            {
                // Merges stacks that share an item and an enchantment asset, ignoring enchantment
                // level. The first generated stack object of each kind absorbs the later ones'
                // counts, so the generated stacks themselves are changed.
                bool completedMerge = false;
                foreach (var combined in combinedList)
                {
                    if (item.item == combined.item && item.enchantment?.enchantment == combined.enchantment?.enchantment)
                    {
                        combined.count += item.count;
                        completedMerge = true;
                        break;
                    }
                }
                if(!completedMerge)
                    combinedList.Add(item);
            }
            
            var log = "";
            foreach (var item in combinedList)
            {
                string s = $"{item.count}x {item.item.itemName.Get()}";
                var name = $"{item.count}x {item.item.itemName.Get()} ({item.item.name})";
                if(item.enchantment != null)
                {
                    name += $" + {item.enchantment.enchantment.enchantmentName} {item.enchantment.level}";
                    s += $" + {item.enchantment.enchantment.enchantmentName} {item.enchantment.level}";
                }
                log += s + "\n";

                // Outside play mode the result is only logged. The inventory call receives the
                // item and count but not the enchantment.
                if (Application.isPlaying)
                {
                    PlayerCharacter.instance.Inventory.AddItemData(item.item, item.count, sendAIMessages: false, itemUIAnim: true);
                }
            }
            // Drops the per-entry leveled weight caches of every group after generation.
            ClearLeveledWeightCache();

            // The reported number counts generated stacks before merging, not individual items.
            Debug.Log($"Generated {items.Count} items {log}");
        }

        public void ClearLeveledWeightCache()
        {
            foreach (var group in itemGroups)
            {
                foreach (var item in group.items)
                {
                    item.ClearLeveledWeightCache();
                }
            }
        }

        /// <summary>
        /// Rolls each asset's list count times independently, so count 3 can give three different
        /// results. Null assets and assets without a list are skipped.
        /// </summary>
        public static CountedItemDataList GetItems(List<CountedItemListAsset> assets, ItemListRequester requester)
        {
            CountedItemDataList itemList;
            itemList.list = new List<CountedItemData>();

            foreach (var asset in assets)
            {
                if (asset == null || asset.list == null)
                    continue;

                for (int i = 0; i < asset.count; i++)
                {
                    // Uses the default sameEnchantmentForAllItems argument, so only the list
                    // asset's own flag can make its enchantments shared.
                    var val = asset.list.GetCountedItems(requester);
                    if(val.list != null)
                        itemList.list.AddRange(val.list);
                }
            }

            return itemList;
        }

        public static CountedItemDataList GetItems(List<ItemListAsset> assets, ItemListRequester requester)
        {
            CountedItemDataList itemList;
            itemList.list = new List<CountedItemData>();

            foreach (var asset in assets)
            {
                if (asset == null)
                    continue;

                var val = asset.GetCountedItems(requester);
                if (val.list != null)
                    itemList.list.AddRange(val.list);
            }

            return itemList;
        }

        /// <summary>
        /// ItemListRequester has only the level field, so assigning it fully initialises the local
        /// struct.
        /// </summary>
        public CountedItemDataList GetCountedItems(int level = 1, bool sameEnchantmentForAllItems = false)
        {
            ItemListRequester listRequester;
            listRequester.level = level;
            return GetCountedItems(listRequester, sameEnchantmentForAllItems);
        }

        /// <summary>
        /// Gets the total list of item datas
        /// </summary>
        public CountedItemDataList GetCountedItems(ItemListRequester requester, bool sameEnchantmentForAllItems = false)
        {
            CountedItemDataList itemList;
            itemList.list = new List<CountedItemData>();

            foreach (var group in itemGroups)
            {
                // A NullReferenceException inside one group drops that group's whole output,
                // because results are added only after GetItems returns. Generation then continues
                // with the next group.
                try
                {
                    itemList.list.AddRange(group.GetItems(requester));
                }
                catch(System.NullReferenceException e) { continue; }
            }

            // Either the argument or the asset's own field switches to a single shared roll.
            if(sameEnchantmentForAllItems || this.sameEnchantmentForAllItems)
            {
                var items = itemList.list.Select(l => l.item).ToList();
                // One chance check and one roll for the whole set, filtered against all generated
                // items together, so with rerollUntilPassFilter the chosen enchantment must suit
                // every item. When the chance check fails, nothing changes, even with
                // overrideEnchantments.
                if(Random.value >= noEnchantmentChance)
                {
                    var enchantment = enchantmentGroup.RollEnchantment(requester, items, rerollUntilPassFilter);
                    foreach (var item in itemList.list)
                    {
                        // Existing enchantments are kept unless overriding. When overriding, a
                        // null roll clears them.
                        if (overrideEnchantments || item.enchantment == null)
                        {
                            item.enchantment = enchantment;
                        }
                    }
                }
            }
            else
            {
                // Per-stack mode: each stack gets its own chance check and a roll filtered against
                // only its own item. The roll happens before the override test, so it consumes
                // random values even when the result is discarded.
                foreach (var item in itemList.list)
                {
                    var items = new List<ItemData> { item.item };
                    if (Random.value >= noEnchantmentChance)
                    {
                        var enchantment = enchantmentGroup.RollEnchantment(requester, items, rerollUntilPassFilter);
                        if (overrideEnchantments || item.enchantment == null)
                        {
                            item.enchantment = enchantment;
                        }
                    }
                }
            }

            return itemList;
        }
    }

    [System.Serializable]
    public class ItemGroup
    {
        /// <summary>
        /// pickAll takes every entry once; pickX makes a number of weighted picks.
        /// </summary>
        public enum GroupType {pickX, pickAll}
        public GroupType groupType;
        public int pickCount = 1;
        public bool randomPickCount;
        public int pickCountMax = 1;
        public List<WeightedItemData> items;

        public List<CountedItemData> GetItems(ItemListRequester requester)
        {
            if (items == null || items.Count == 0)
                return new List<CountedItemData>();

            List<CountedItemData> returns = new List<CountedItemData>();
            if (groupType == GroupType.pickAll)
            {
                foreach (var item in items)
                    returns.AddRange(item.GetCountedItems(requester));
            }
            else
            {
                // Sum of all entries' level-dependent weights, which sets the range for each
                // random pick.
                float totalWeight = 0f;
                for (int i = 0; i < items.Count; i++)
                {
                    totalWeight += items[i].GetWeight(requester.level);
                }

                // Unity's integer Random.Range excludes its maximum, hence the +1. For example,
                // pickCount 1 and pickCountMax 3 give 1, 2 or 3 picks.
                int pickCount = randomPickCount ? UnityEngine.Random.Range(this.pickCount, pickCountMax + 1) : this.pickCount;
                // Picks are made with replacement, so the same entry can be chosen more than once.
                for (int i = 0; i < pickCount; i++)
                {
                    // Walks a running weight total and takes the first positive-weight entry whose
                    // total reaches the random point. Example: weights 2, 0 and 3 give a total of
                    // 5; a point of 3.1 passes the first entry (running total 2), skips the zero,
                    // and lands on the third (running total 5).
                    float randomWeightPick = Random.Range(0, totalWeight);
                    float weightAccumulation = 0;
                    for (int j = 0; j < items.Count; j++)
                    {
                        if (items[j].GetWeight(requester.level) <= 0)
                            continue;

                        weightAccumulation += items[j].GetWeight(requester.level);
                        if (weightAccumulation >= randomWeightPick)
                        {
                            returns.AddRange(items[j].GetCountedItems(requester));
                            break;
                        }
                    }
                }
            }

            return returns;
        }
    }

    [System.Serializable]
    public class CountedItemListAsset
    {
        /// <summary>
        /// Pairs an item list with the number of independent times the static GetItems overload
        /// rolls it.
        /// </summary>
        public ItemListAsset list;
        public int count = 1;
    }

    public struct ItemListRequester
    {
        /// <summary>
        /// Level that sets entry weights and is passed through enchantment rolls.
        /// </summary>
        public int level;

        public ItemListRequester(int level)
        {
            this.level = level;
        }
    }
}
