/*
 * Describes one weighted entry of an item list: either a single ItemData or a nested
 * ItemListAsset. It also holds a fixed or random count and a weight that can vary by level.
 * GetCountedItems turns the entry into item/count pairs for a requester, multiplying a nested
 * list's counts by this entry's count. GetWeight parses leveledWeightLogic once into cached
 * ranges. After the string is edited, ClearLeveledWeightCache must be called so the next call
 * parses it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    [System.Serializable]
    public class WeightedItemData
    {
        public bool isList;
        public ItemData singleItem;
        public ItemListAsset listAsset;
        public bool enableRangedCount = false;
        public int minCount;
        public int maxCount;
        public int count = 1;

        public int weight = 1;
        public bool enableLeveledWeight = false;
        /// <summary>
        /// Comma-separated "start-end=weight" ranges, listed in ascending order. int.TryParse and
        /// float.TryParse accept the spaces around each number.
        /// </summary>
        public string leveledWeightLogic = "1-10=0, 10-20=0, 20-30=0, 30-40=0";
        public bool enableLeveledWeightShift = false;
        public string leveledWeightShiftLogic = "10=-3, 20=+3";

        public bool sameEnchantmentForAllItems = false;
        public bool showComplex;

        /// <summary>
        /// Throws NullReferenceException when the selected source is unassigned. For a list, one
        /// count is drawn and applied to every item: a list giving 2 of an item, with a drawn count
        /// of 3, yields 6.
        /// </summary>
        public List<CountedItemData> GetCountedItems(ItemListRequester requester)
        {
            if(isList)
            {
                if(listAsset == null)
                    throw new NullReferenceException();

                List<CountedItemData> listItemData = listAsset.GetCountedItems(requester, sameEnchantmentForAllItems).list;
                int count = GetCount(requester.level);
                foreach(CountedItemData data in listItemData)
                {
                    data.count *= count;
                }
                return listItemData;
            }

            if(singleItem == null)
                throw new NullReferenceException();

            return new List<CountedItemData>()
            {
                new CountedItemData(singleItem, GetCount(requester.level)),
            };
        }

        /// <summary>
        /// Null means the string has not been parsed yet. A parse error leaves only the ranges that
        /// come after the bad entry in the string.
        /// </summary>
        private List<LevelWeight> cachedLevelWeights;

        public void ClearLeveledWeightCache()
        {
            cachedLevelWeights = null;
        }

        /// <summary>
        /// Parses entries from last to first and inserts each one at the front, so the cache ends
        /// up in string order.
        /// </summary>
        private void BuildLeveledWeightCache()
        {
            cachedLevelWeights = new List<LevelWeight>();

            string definitionString = leveledWeightLogic;
            string[] requirements = definitionString.Split(',');
            if(requirements.Length == 0)
            {
                Debug.LogError("Weighted Item Data cannot have 0 levels if leveled weight is enabled");
                return;
            }
            
            // Go in reverse order
            for(int i = requirements.Length - 1; i >= 0; i--)
            {
                string requirement = requirements[i];
                string[] parts = requirement.Split('=');
                if (parts.Length != 2)
                {
                    Debug.LogError("Failed to parse leveled weight " + requirement);
                    return;
                }
                string[] levels = parts[0].Split('-');
                if (levels.Length != 2)
                {
                    Debug.LogError("Failed to parse leveled weight " + requirement);
                    return;
                }
                int rangeStart, rangeEnd;
                if (!int.TryParse(levels[0], out rangeStart) || !int.TryParse(levels[1], out rangeEnd))
                {
                    Debug.LogError("Failed to parse leveled weight " + requirement);
                    return;
                }
                float valueToAdd;
                if (!float.TryParse(parts[1], out valueToAdd))
                {
                    Debug.LogError("Failed to parse leveled weight " + requirement);
                    return;
                }

                cachedLevelWeights.Insert(0, new LevelWeight()
                {
                    rangeStart = rangeStart,
                    rangeEnd = rangeEnd,
                    rangeWeight = valueToAdd
                });
            }
        }

        private class LevelWeight
        {
            public int rangeStart;
            public int rangeEnd;
            public float rangeWeight;
        }

        /// <summary>
        /// Example with "1-10=5, 10-20=8, 20-30=2": level 35 is at or past the last end (30), so it
        /// gets 2. Level 25 matches 20-30 and gets 2. Level 10 fails 20-30 on its start, then
        /// matches 10-20 and gets 8. Level 5 matches no later range and falls through to the first
        /// weight, 5. When leveled weight is disabled, the plain integer weight is returned.
        /// </summary>
        public float GetWeight(int level)
        {
            if(enableLeveledWeight)
            {
                // Cache
                if(cachedLevelWeights == null)
                {
                    BuildLeveledWeightCache();
                }
                if(cachedLevelWeights.Count == 0)
                {
                    Debug.LogError("Cached Levels enabled with no levels");
                    return 0;
                }

                // Use the last weight after the last level
                if(level >= cachedLevelWeights[cachedLevelWeights.Count - 1].rangeEnd)
                {
                    return cachedLevelWeights[cachedLevelWeights.Count - 1].rangeWeight;
                }

                // From 1 not 0
                for (int i = cachedLevelWeights.Count - 1; i >= 1; i--)
                {
                    // If not in this range, skip
                    if (level >= cachedLevelWeights[i].rangeEnd)
                        continue;

                    // Each range is matched by its end boundary and its own start, so
                    // a level equal to a shared boundary like 10 falls into the later range.
                    if (level >= cachedLevelWeights[i].rangeStart)
                    {
                        return cachedLevelWeights[i].rangeWeight;
                    }
                }

                // Return first set
                return cachedLevelWeights[0].rangeWeight;
            }

            return weight;
        }

        public int GetCount(int level)
        {
            if (enableRangedCount)
            {
                // Random.Range with integers excludes the maximum, so +1 makes maxCount reachable:
                // min 2 and max 4 give 2, 3 or 4.
                return UnityEngine.Random.Range(minCount, maxCount + 1);
            }

            return count;
        }

        public bool PassesLevelRequirement(int level)
        {
            return true;
        }
    }
}
