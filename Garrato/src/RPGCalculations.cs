/*
 * Derives starting skill values from RPGBalance tuning. Skills come either all from a level, or
 * each from a weighted mix of the five core attributes plus a boost for major skills. Both paths
 * build a new CharSkills and set each BaseValue through CalcValue or CalcValueLvl, which apply
 * skillLevelCap and round up. A private helper tallies skill weights from the kinds of items in an
 * inventory.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class RPGCalculations
    {
        public static int attStartingPoints = 4;

        public static CharSkills GenerateIntialSkillsBasedOnLevel(int level)
        {
            var skills = new CharSkills();

            // Every stat gets the same value, because the value depends only on the level.
            foreach(var s in skills.stats)
            {
                s.Value.BaseValue = CalcValueLvl(level);
            }

            return skills;
        }

        public static CharSkills GenerateIntialSkillsBasedOnAttributes(int level, CharAttributes attributes, List<string> majorSkills)
        {
            var skills = new CharSkills();

            var strength = attributes.stats[CoreStats.strength].BaseValue;
            var agil = attributes.stats[CoreStats.agility].BaseValue;
            var charisma = attributes.stats[CoreStats.charisma].BaseValue;
            var intel = attributes.stats[CoreStats.intelligence].BaseValue;
            var endurance = attributes.stats[CoreStats.endurance].BaseValue;

            float stealth = agil;
            float thievary = agil;
            float speech = charisma;
            float Alteration = intel;
            float Conjuration = intel;
            float Elemental = intel;
            float mysticism = intel;
            float Restoration = intel;

            float heavyWeapon = strength;
            // Mixed skills blend two attributes. For example, strength 8 and agility 4 give light
            // weapon 6 + 1 = 7, and endurance 9 with strength 3 gives heavy armour 6 + 1 = 7.
            float lightWeapon = (strength * 0.75f) + (agil * 0.25f);
            float fineWeapon = agil;
            float marksman = agil;
            float alchemy = (intel * 0.5f) + (agil * 0.5f);

            float heavyArmor = (endurance * 0.6666667f) + (strength * 0.33333334f);
            float lightArmor = (endurance * 0.6666667f) + (agil * 0.33333334f);

            skills.stats[CoreStats.stealth].BaseValue = CalcValue(level, stealth);
            skills.stats[CoreStats.thievery].BaseValue = CalcValue(level, thievary);
            skills.stats[CoreStats.speech].BaseValue = CalcValue(level, speech);
            skills.stats[CoreStats.alterationMagic].BaseValue = CalcValue(level, Alteration);
            skills.stats[CoreStats.conjurationMagic].BaseValue = CalcValue(level, Conjuration);
            skills.stats[CoreStats.elementalMagic].BaseValue = CalcValue(level, Elemental);
            skills.stats[CoreStats.psychicMagic].BaseValue = CalcValue(level, mysticism);
            skills.stats[CoreStats.restorationMagic].BaseValue = CalcValue(level, Restoration);

            skills.stats[CoreStats.heavyWeapon].BaseValue = CalcValue(level, heavyWeapon);
            skills.stats[CoreStats.lightWeapon].BaseValue = CalcValue(level, lightWeapon);
            skills.stats[CoreStats.fineWeapon].BaseValue = CalcValue(level, fineWeapon);
            skills.stats[CoreStats.marksman].BaseValue = CalcValue(level, marksman);
            skills.stats[CoreStats.alchemy].BaseValue = CalcValue(level, alchemy);

            skills.stats[CoreStats.heavyArmor].BaseValue = CalcValue(level, heavyArmor);
            skills.stats[CoreStats.lightArmor].BaseValue = CalcValue(level, lightArmor);

            // The boost is added after CalcValue applies the cap, so a major skill can end above
            // skillLevelCap.
            foreach (var skill in majorSkills)
            {
                skills.stats[skill].BaseValue += RPGBalance.Instance.majorSkillBoost;
            }

            return skills;
        }

        /// <summary>
        /// Keys are stat ids; weights for a repeated id add up.
        /// </summary>
        static Dictionary<string, int> GetSkillWeightsFromInventory(Inventory inventory)
        {
            var weights = new Dictionary<string, int>();

            int totalweight = 0;

            System.Action<string, int, Dictionary<string, int>> AddValue = (s, n, d) =>
            {
                if (d.ContainsKey(s))
                {
                    d[s] += n;
                }
                else
                {
                    d.Add(s, n);
                }

                totalweight += n;
            };

            // Per item: armour adds 1 to its stat type when one is set, melee adds 5 to its stat
            // type, bows add 5 and throwables other than throwing potions add 3 to marksman, and
            // spells add 3 to their spell's stat. One melee weapon and one bow therefore give 5 to
            // the weapon's stat and 5 to marksman.
            foreach (var item in inventory.Stacks)
            {
                var armor = item.Item as Item.ArmorItem;
                if (armor != null)
                {
                    if (armor.itemData.statType.Get() != null)
                    {
                        AddValue(armor.itemData.statType.Get().id, 1, weights);
                    }
                }

                var melee = item.Item as Item.MeleeItem;
                if (melee != null)
                {
                    AddValue(melee.itemData.statType.Get().id, 5, weights);
                }

                var ranged = item.Item as Item.BowItem;
                if (ranged != null)
                {
                    AddValue(CoreStats.marksman, 5, weights);
                }

                var thowable = item.Item as Item.ThrowingItem;
                if (thowable != null && !(thowable is Item.ThrowingPotion))
                {
                    AddValue(CoreStats.marksman, 3, weights);
                }

                var spell = item.Item as Item.SlateSpellItem;
                if (spell != null)
                {
                    var spellStat = spell.itemData.spellData.Get().spellData?.statType?.id;

                    if(spellStat != null)
                    {
                        AddValue(spellStat, 3, weights);
                    }
                }
            }

            return weights;
        }

        static int CalcValue(int level, float coreValue)
        {
            float baseValue = RPGBalance.Instance.autoSkillBase;
            float multBonus = RPGBalance.Instance.autoSkillMult;
            float levelCap = RPGBalance.Instance.skillLevelCap;

            // The cap applies before rounding up. For example, base 5, mult 1.5 and core 7 give
            // 15.5, which becomes 16; with a cap of 10 the result is 10.
            return Mathf.CeilToInt(Mathf.Min(baseValue + (multBonus * coreValue), levelCap));
        }

        static int CalcValueLvl(int level)
        {
            float baseValue = RPGBalance.Instance.autoSkillNPCBase;
            float multBonus = RPGBalance.Instance.autoSkillNPCMultPerLvl;
            float levelCap = RPGBalance.Instance.skillLevelCap;

            // Example: base 5 with 2 per level at level 10 gives 25, limited to skillLevelCap,
            // with fractions rounded up.
            return Mathf.CeilToInt(Mathf.Min(baseValue + (multBonus * level), levelCap));
        }
    }
}
