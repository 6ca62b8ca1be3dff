/*
 * Chooses which item lists and extra items a character receives by scoring each configured
 * possibility against the player's stats, traits, gained factions and major skills.
 * GetPassingPossibilities asks each ItemGroupPossibility for its score through GetPoints and keeps
 * the ones that reach their requiredPoints. If the group is required, it also keeps the ones that
 * fall short, at a score of zero. It then sorts them from highest to lowest with ItemGroupSorter
 * and joins the items of the top entries, up to limit unless noLimit is set. Stat and trait checks
 * read PlayerCharacter.instance, so that singleton must exist before scoring.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Garrato/Character Item Group")]
    public class CharacterItemGroup : ScriptableObject
    {
        /// <summary>
        /// When noLimit is true, every kept possibility adds its items and limit is ignored;
        /// otherwise at most limit do, and a limit of zero or less yields nothing.
        /// </summary>
        [Header("Rules")]
        public bool noLimit;
        public int limit;
        /// <summary>
        /// When set, possibilities below their threshold are still kept with a score of zero, so
        /// the group can yield items even when nothing passes.
        /// </summary>
        public bool required;
        public List<ItemGroupPossibility> possibilities;

        /// <summary>
        /// Orders by score from high to low by comparing c2 to c1; scores 3, 7, 5 sort to 7, 5, 3.
        /// List.Sort is unstable, so equal scores keep no guaranteed order.
        /// </summary>
        public class ItemGroupSorter : IComparer<System.Tuple<int, ItemGroupPossibility>>
        {
            public int Compare(System.Tuple<int, ItemGroupPossibility> c1, System.Tuple<int, ItemGroupPossibility> c2)
            {
                return c2.Item1.CompareTo(c1.Item1);
            }
        }

        [System.Serializable]
        public class ItemGroupPossibility
        {
            public List<Garrato.Item.CountedItemListAsset> itemsLists;
            public List<Garrato.Item.CountedItemData> additionalItems;
            public int requiredPoints;

            [Header("Checks")]
            public List<StatCheck> statChecks;
            public List<TraitCheck> traitChecks;
            public List<FactionCheck> factionChecks;
            public List<MajorSkillCheck> majorSkillChecks;

            /// <summary>
            /// Adds the points of every passing check across all four lists, in order: stat, trait,
            /// faction, then major skill. A failing optional check adds nothing, and a failing
            /// required check returns -1 at once. For example, a passing stat worth 2, a failing
            /// optional trait and a passing faction worth 3 give 5. All four lists must be
            /// non-null.
            /// </summary>
            public int GetPoints(List<Faction> gainedFactions, List<string> majorSkills)
            {
                int points = 0;

                foreach(StatCheck check in statChecks)
                {
                    if (!check.PassesCheck())
                    {
                        if (check.required)
                        {
                            return -1;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    points += check.points;
                }

                foreach (TraitCheck check in traitChecks)
                {
                    if (!check.PassesCheck())
                    {
                        if (check.required)
                        {
                            return -1;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    points += check.points;
                }

                foreach (FactionCheck check in factionChecks)
                {
                    if (!check.PassesCheck(gainedFactions))
                    {
                        if (check.required)
                        {
                            return -1;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    points += check.points;
                }

                foreach (MajorSkillCheck check in majorSkillChecks)
                {
                    if (!check.PassesCheck(majorSkills))
                    {
                        if (check.required)
                        {
                            return -1;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    points += check.points;
                }

                return points;
            }
        }

        /// <summary>
        /// A failing check with required set disqualifies the whole possibility; points count only
        /// when the check passes.
        /// </summary>
        [System.Serializable]
        public class Check
        {
            public bool required;
            public int points;
            public bool invert;
        }

        [System.Serializable]
        public class StatCheck : Check
        {
            public StatType stat;
            public int minimumValue;
            public int maximumValue;

            /// <summary>
            /// Passes when the stat's base value lies within minimumValue..maximumValue inclusive.
            /// The value comes from attributes when stat.isAttribute is set and from skills
            /// otherwise; minimum 3 and maximum 5 accept 3, 4 and 5.
            /// </summary>
            public bool PassesCheck()
            {
                if (stat.isAttribute)
                {
                    if (PlayerCharacter.instance.Stats.attributes.GetStat(stat.id).BaseValue <= maximumValue && PlayerCharacter.instance.Stats.attributes.GetStat(stat.id).BaseValue >= minimumValue)
                    {
                        return true;
                    }
                }
                else
                {
                    if (PlayerCharacter.instance.Stats.skills.GetStat(stat.id).BaseValue <= maximumValue && PlayerCharacter.instance.Stats.skills.GetStat(stat.id).BaseValue >= minimumValue)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        [System.Serializable]
        public class TraitCheck : Check
        {
            public TraitType trait;

            public bool PassesCheck()
            {
                return PlayerCharacter.instance.Stats.HasTrait(trait.id);
            }
        }

        [System.Serializable]
        public class FactionCheck : Check
        {
            public Faction faction;

            public bool PassesCheck(List<Faction> gainedFactions)
            {
                // Uses the list's Contains, so the faction must be equal to an entry in
                // gainedFactions under Faction's equality.
                return gainedFactions.Contains(faction);
            }
        }

        [System.Serializable]
        public class MajorSkillCheck : Check
        {
            public string majorSkill;

            /// <summary>
            /// List&lt;string&gt;.Contains compares ordinally, so the match is exact and
            /// case-sensitive.
            /// </summary>
            public bool PassesCheck(List<string> majorSkills)
            {
                return majorSkills.Contains(majorSkill);
            }
        }

        /// <summary>
        /// Returns the concatenated item lists and additional items of the best-scoring
        /// possibilities. For example, with limit 2 and scores 4 (passing), 1 (short, in a required
        /// group, so kept at 0) and 6, the sorted order is 6, 4, 0, and only the first two
        /// contribute.
        /// </summary>
        public (List<Garrato.Item.CountedItemListAsset>, List<Garrato.Item.CountedItemData>) GetPassingPossibilities(List<Faction> gainedFactions, List<string> majorSkills)
        {
            List<System.Tuple<int, ItemGroupPossibility>> sortedIndexes = new List<System.Tuple<int, ItemGroupPossibility>>();

            for (int i = 0; i < possibilities.Count; i++)
            {
                ItemGroupPossibility possibility = possibilities[i];
                int points = possibility.GetPoints(gainedFactions, majorSkills);
                // Scores below the threshold are dropped unless the group is required, including a
                // -1 from a failed required check.
                if (points >= possibility.requiredPoints)
                {
                    sortedIndexes.Add(new System.Tuple<int, ItemGroupPossibility>(points, possibility));
                }
                else if (required)
                {
                    sortedIndexes.Add(new System.Tuple<int, ItemGroupPossibility>(0, possibility));
                }
            }

            sortedIndexes.Sort(new ItemGroupSorter());

            List<Garrato.Item.CountedItemListAsset> totalItemLists = new List<Garrato.Item.CountedItemListAsset>();
            List<Garrato.Item.CountedItemData> additionalItems = new List<Garrato.Item.CountedItemData>();

            for(int i = 0; i < (noLimit ? sortedIndexes.Count : Mathf.Min(limit, sortedIndexes.Count)); i++)
            {
                // Items are appended in rank order, and duplicates across possibilities are not
                // merged.
                totalItemLists.AddRange(sortedIndexes[i].Item2.itemsLists);
                additionalItems.AddRange(sortedIndexes[i].Item2.additionalItems);
            }

            return (totalItemLists, additionalItems);
        }
    }
}
