using Garrato.Animation;
using Garrato.Avatar;
using System;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Tuple of spell data and level for SlateSpellItemData
    /// </summary>
    [Serializable]
    public class LeveledSpellDataParameter : Parameter<LeveledSpellData> { }

    /// <summary>
    /// Item data for SlateSpellItem type items. Spell slates are items that can cast a spell effect after a cost is fully subtracted from their charge
    /// </summary>
    [Serializable]
    [CreateAssetMenu(menuName = "Garrato/Item/Slate Spell")]
    public class SlateSpellItemData : PrimaryHandItemData
    {
        /// <summary>
        /// A level and a spell data pair. GetItemName reads both to fill the {lvl} and {name}
        /// placeholders.
        /// </summary>
        public LeveledSpellDataParameter spellData = new LeveledSpellDataParameter();
        
        public Parameter<bool> spawnWhenSheathed = new Parameter<bool>();
        public Parameter<bool> isSpellScroll = new Parameter<bool>();

        public Parameter<float> costMultiplier = new Parameter<float>();

        public override Type GetItemType()
        {
            return typeof(SlateSpellItem);
        }

        /// <summary>
        /// With no spell assigned, the raw name is returned with its placeholders untouched. For
        /// example, "Slate of {name} {lvl}" with level 3 fills {lvl} with RomanNumerals.ToRoman(3).
        /// </summary>
        public override string GetItemName()
        {
            var name = itemName.Get();
            var leveledSpell = spellData.Get();

            // Unity's bool check also catches destroyed spell assets.
            if (!leveledSpell.spellData) { return name; }

            return name
                .Replace("{lvl}", RomanNumerals.ToRoman(leveledSpell.level))
                .Replace("{name}", leveledSpell.spellData.spellName);
        }
    }
}
