/*
 * Scores how useful a spell is for an AI caster. It checks the caster's current target, or the
 * caster itself when checkTargetEnemy is off, for status effects, enchantments on equipped items,
 * item-filter matches and the spell on a held slate item. Each check that fires adds, then
 * multiplies, the running value. With applySingleCheck the first check to fire returns at once.
 * Otherwise all checks accumulate, and failureValue replaces a result that ends equal to
 * baseValue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class TargetAIValueSpellEffect : SpellEffect
    {
        /// <summary>
        /// The four check types share one shape: add, then multiply, with the multiplier defaulting
        /// to LeveledFloat(1, 0); invert makes a check fire when nothing listed is found.
        /// </summary>
        [System.Serializable]
        public class StatusEffectAIValue
        {
            public LeveledFloat addAIValue;
            public LeveledFloat multiplyAIValue = new LeveledFloat(1, 0);
            public List<StatusEffectData> ifHasStatusEffect;
            public bool invert;
        }

        [System.Serializable]
        public class EnchantmentAIValue
        {
            public LeveledFloat addAIValue;
            public LeveledFloat multiplyAIValue = new LeveledFloat(1, 0);
            public List<Item.EnchantmentData> ifHasEnchantment;
            public bool invert;
        }

        [System.Serializable]
        public class SpellDataAIValue
        {
            public LeveledFloat addAIValue;
            public LeveledFloat multiplyAIValue = new LeveledFloat(1, 0);
            public List<SpellData> ifHasSpellData;
            public bool invert;
        }

        [System.Serializable]
        public class ItemFilterAIValue
        {
            public LeveledFloat addAIValue;
            public LeveledFloat multiplyAIValue = new LeveledFloat(1, 0);
            public ItemFilter itemFilter;
            public bool invert;
        }

        public List<StatusEffectAIValue> statusEffectChecks;
        public List<EnchantmentAIValue> enchantmentChecks;
        public List<SpellDataAIValue> spellChecks;
        public List<ItemFilterAIValue> itemChecks;
        public float baseValue;
        public bool applySingleCheck = true;
        public float failureValue = -1;
        public bool checkTargetEnemy = true;

        public override float GetAIValue(float level, CharacterBase caster = null, IEffectable target = null)
        {
            // With checkTargetEnemy on, a caster that is not a NonPlayerCharacter gives a null
            // target.
            var actualTarget = caster;

            if (checkTargetEnemy)
            {
                actualTarget = (caster as NonPlayerCharacter)?.aiController.Targetter.CurrentTarget;
            }

            // No target returns baseValue directly, not failureValue.
            if (actualTarget == null) return baseValue;

            float value = baseValue;

            foreach (var statusCheck in statusEffectChecks)
            {
                bool result = false;

                foreach (var status in statusCheck.ifHasStatusEffect)
                {
                    var e = actualTarget.GetCurrentStatusEffect(status);

                    if (e != null)
                    {
                        result = true;
                        break;
                    }
                }

                // A check fires when something was found and invert is false, or nothing was found
                // and invert is true. Example: baseValue 2, add 3, multiply 2 gives (2 + 3) * 2 =
                // 10.
                if (result == statusCheck.invert) continue;

                value += statusCheck.addAIValue.GetValue(level);
                value *= statusCheck.multiplyAIValue.GetValue(level);
                if (applySingleCheck) return value;
            }

            // Equipped items are fetched once and shared by the enchantment and item-filter
            // checks.
            var allItems = actualTarget.equippedItems.GetAllItems();

            foreach (var enchantmentCheck in enchantmentChecks)
            {
                var result = false;

                foreach (var enchantment in enchantmentCheck.ifHasEnchantment)
                {
                    foreach (var item in allItems)
                    {
                        var e = item.GetEnchantment(enchantment);

                        if (e != null)
                        {
                            result = true;
                            break;
                        }
                    }

                    // Stops at the first enchantment found on any item; one hit is enough for the
                    // check to fire.
                    if (result) break;
                }

                if (result == enchantmentCheck.invert) continue;

                value += enchantmentCheck.addAIValue.GetValue(level);
                value *= enchantmentCheck.multiplyAIValue.GetValue(level);
                if (applySingleCheck) return value;
            }

            foreach (var itemCheck in itemChecks)
            {
                var result = false;

                foreach (var item in allItems)
                {
                    if (itemCheck.itemFilter.PassesItemCheck(item))
                    {
                        result = true;
                        break;
                    }
                }

                if (result == itemCheck.invert) continue;

                value += itemCheck.addAIValue.GetValue(level);
                value *= itemCheck.multiplyAIValue.GetValue(level);
                if (applySingleCheck) return value;
            }

            // Spell checks run only when the target holds a SlateSpellItem with spell data;
            // otherwise the value is returned here and skips the failureValue fallback below.
            var slateItem = actualTarget.GetPrimaryHandItem() as Item.SlateSpellItem;

            var spell = slateItem?.itemData.spellData.Get()?.spellData;

            if (spell == null) return value;

            foreach (var spellCheck in spellChecks)
            {
                bool result = false;

                if (spellCheck.ifHasSpellData.Contains(spell))
                {
                    result = true;
                }

                if (result == spellCheck.invert) continue;

                value += spellCheck.addAIValue.GetValue(level);
                value *= spellCheck.multiplyAIValue.GetValue(level);
                if (applySingleCheck) return value;
            }

            // Equality with baseValue means no check changed the value: either none fired, or the
            // fired checks netted out, such as add 0 and multiply 1. Example: baseValue 0 with no
            // matches returns failureValue, -1 by default.
            if (value == baseValue)
            {
                return failureValue;
            }

            return value;
        }
    }
}
