/*
 * Holds a weighted tree of enchantment choices used when generating items. An EnchantmentGroup is
 * a list of WeightedEnchantmentData entries, each either a single EnchantmentData leaf or, when
 * isList is set, a nested EnchantmentGroupAsset whose group is searched recursively; the asset
 * simply forwards every call to its group. The tree supports three walks: listing every leaf,
 * listing leaves that support a set of items, and a weighted random roll that descends from group
 * to chosen entry until a leaf yields a LeveledEnchantmentData or null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Garrato.Item
{
    [CreateAssetMenu(menuName = "Garrato/Item/Enchantment List Asset")]
    public class EnchantmentGroupAsset : ScriptableObject
    {
        public EnchantmentGroup enchantmentGroup;

        /// <summary>
        /// Gets all the possible enchantments in this list
        /// </summary>
        public List<LeveledEnchantmentData> GetEnchantments(ItemListRequester requester)
        {
            return enchantmentGroup.GetEnchantments(requester);
        }
        /// <summary>
        /// Gets all the possible enchantments in this list
        /// </summary>
        public List<LeveledEnchantmentData> GetEnchantmentsThatPassItems(List<ItemData> itemsToPassFilter)
        {
            return enchantmentGroup.GetEnchantmentsThatPassItems(itemsToPassFilter);
        }
        /// <summary>
        /// Rolls the list to obtain an enchantment that passes through the filter
        /// </summary>
        /// <param name="rerollUntilPassFilter">if false, will just return null</param>
        public LeveledEnchantmentData RollEnchantment(ItemListRequester requester, List<ItemData> itemsToPassFilter, bool rerollUntilPassFilter)
        {
            return enchantmentGroup.RollEnchantment(requester, itemsToPassFilter, rerollUntilPassFilter);
        }
    }

    [System.Serializable]
    public class EnchantmentGroup
    {
        /// <summary>
        /// Entries with their relative weights; the weights only matter in RollEnchantment.
        /// </summary>
        public List<WeightedEnchantmentData> enchantments;

        /// <summary>
        /// Gets all the possible enchantments in this list
        /// </summary>
        public List<LeveledEnchantmentData> GetEnchantments(ItemListRequester requester)
        {
            if (enchantments == null || enchantments.Count == 0)
                return new List<LeveledEnchantmentData>();

            var list = new List<LeveledEnchantmentData>();
            // Weights are not used here; every entry is included.
            foreach (var enchantment in enchantments)
                list.AddRange(enchantment.GetEnchantments(requester));
            return list;
        }
        /// <summary>
        /// Gets all the possible enchantments in this list that pass the weighted filter
        /// </summary>
        public List<LeveledEnchantmentData> GetEnchantmentsThatPassItems(List<ItemData> itemsToPassFilter)
        {
            if (enchantments == null || enchantments.Count == 0)
                return new List<LeveledEnchantmentData>();

            var returnList = new List<LeveledEnchantmentData>();
            foreach (var enchantment in enchantments)
            {
                // Null entries add nothing to the result.
                if (enchantment != null)
                    returnList.AddRange(enchantment.GetEnchantmentsThatPassItems(itemsToPassFilter));
            }

            //disable this layer of enchantments if we can't get at least one item that will work
            if (returnList.Count == 0)
                return new List<LeveledEnchantmentData>();
            else
                return returnList;
        }
        /// <summary>
        /// Gets all the possible enchantments in this list with at least one passable item
        /// </summary>
        public List<WeightedEnchantmentData> GetWeightedEnchantmentsThatPassItems(List<ItemData> itemsToPassFilter)
        {
            if (enchantments == null || enchantments.Count == 0)
                return new List<WeightedEnchantmentData>();

            var returnList = new List<WeightedEnchantmentData>();
            // Keeps the entry itself rather than its leaves, so a nested list survives if any leaf
            // inside it passes, and it still competes with its original weight. Example: entry A
            // (weight 5, its leaf rejects the items) and entry B (weight 1, a list holding one
            // passing leaf) leave only B, which is then picked every time.
            foreach (var enchantment in enchantments)
            {
                //disable this layer of enchantments if we can't get at least one item that will work
                if(enchantment.GetEnchantmentsThatPassItems(itemsToPassFilter).Count>0)
                    returnList.Add(enchantment);
            }

            if (returnList.Count == 0)
                return new List<WeightedEnchantmentData>();
            else
                return returnList;
        }

        /// <summary>
        /// Returns null for an empty group. GetRandomWeightedValue's result is used as an index
        /// into the weight array, and the chosen entry's own RollEnchantment gets the same
        /// arguments, so nested lists repeat the same choice rule down the tree.
        /// </summary>
        public LeveledEnchantmentData RollEnchantment(ItemListRequester requester, List<ItemData> itemsToPassFilter, bool rerollUntilPassFilter)
        {
            if (enchantments == null || enchantments.Count == 0)
                return null;

            if (rerollUntilPassFilter)
            {
                // With rerollUntilPassFilter, only entries reported to hold a supporting leaf take
                // part, and null comes back only when none does. Without the flag, every entry
                // competes by weight; landing on one whose leaf rejects the items yields null, and
                // no other entry is tried.
                List<WeightedEnchantmentData> weightedEnchantments = GetWeightedEnchantmentsThatPassItems(itemsToPassFilter);
                if (weightedEnchantments.Count == 0)
                    return null;
                else
                    return weightedEnchantments[
                        WeightingUtility.GetRandomWeightedValue(
                            weightedEnchantments.Select(e=>e.weight).ToArray())
                        ].RollEnchantment(requester, itemsToPassFilter, rerollUntilPassFilter);
            }
            else
                return enchantments[
                    WeightingUtility.GetRandomWeightedValue(
                        enchantments.Select(e=>e.weight).ToArray())
                    ].RollEnchantment(requester, itemsToPassFilter, rerollUntilPassFilter);
        }
    }

    [System.Serializable]
    public class WeightedEnchantmentData
    {
        /// <summary>
        /// Selects which of enchantmentAsset or enchantmentList this entry uses; the other field is
        /// ignored.
        /// </summary>
        public bool isList;
        public EnchantmentData enchantmentAsset;
        /// <summary>
        /// Relative chance of this entry among its siblings when rolling. Listing ignores it.
        /// </summary>
        public int weight;
        public EnchantmentGroupAsset enchantmentList;

        public List<LeveledEnchantmentData> GetEnchantments(ItemListRequester requester)
        {
            // Leaves are always reported at level 1, with no item filtering.
            if (isList)
                return enchantmentList.GetEnchantments(requester);
            else
                return new List<LeveledEnchantmentData>
                {
                    new LeveledEnchantmentData(enchantmentAsset, level: 1)
                };
        }
        public List<LeveledEnchantmentData> GetEnchantmentsThatPassItems(List<ItemData> items)
        {
            if (isList)
                return enchantmentList.GetEnchantmentsThatPassItems(items);
            else
            {
                // Asks the asset whether it supports the item set as a whole, and a missing asset
                // gives an empty list. The returned entry only sets its enchantment, so its level
                // keeps the type's default.
                if (enchantmentAsset != null && enchantmentAsset.SupportsItems(items))
                    return new List<LeveledEnchantmentData>
                    {
                        new LeveledEnchantmentData()
                        {
                            enchantment = enchantmentAsset
                        }
                    };
                else
                    return new List<LeveledEnchantmentData>();
            }
        }

        public LeveledEnchantmentData RollEnchantment(ItemListRequester requester, List<ItemData> itemsToPassFilter, bool rerollUntilPassFilter)
        {
            if (isList)
                return enchantmentList.RollEnchantment(requester, itemsToPassFilter, rerollUntilPassFilter);
            else
            {
                if (enchantmentAsset == null)
                    return null;

                // Every item must be supported: one unsupported item rejects the leaf, while an
                // empty item list passes. For example, items [a, b] with b unsupported return
                // null.
                foreach (var item in itemsToPassFilter)
                {
                    if(!enchantmentAsset.SupportsItem(item))
                        return null;
                }

                return new LeveledEnchantmentData(enchantmentAsset, level:1);
            }
        }
    }
}
