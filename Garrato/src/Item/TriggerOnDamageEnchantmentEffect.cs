/*
 * Reacts when the owner takes damage. After a success roll and filters on damage form, attacker
 * and attacking weapon, it applies status effects and optional damage to the owner or to the
 * attacker. OnEquip and OnUnequip add and remove the handler on the owner's damage event. Either
 * every status effect is applied or, with selectRandomStatusEffect, one random entry; damage is
 * fixed per level or scaled by the incoming amount and capped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    [Serializable]
    public class TriggerOnDamageEnchantmentEffect : EnchantmentEffect
    {
        public DamageFormFlags filterIncomingDamageForm;
        /// <summary>
        /// The weapon lists match through HasParentInChain on the attacking item's data; any
        /// blacklist match rejects the hit, and a non-empty whitelist needs at least one match.
        /// </summary>
        public List<ItemData> blackListIncomingDamageWeapon;
        public List<ItemData> whiteListIncomingDamageWeapon;
        /// <summary>
        /// Sends effects and damage to the attacker instead of the owner; hits without an attacker
        /// are then ignored.
        /// </summary>
        public bool applyToAttacker;

        [Header("Status Effect")]
        public List<LeveledLeveledStatusEffect> applyStatusEffects;
        public bool selectRandomStatusEffect;

        [Header("Damage")]
        public LeveledFloat damage;
        public DamageForm damageForm;
        public bool damagePoint;
        /// <summary>
        /// When set, the damage value is a factor on the incoming amount, clamped to 0..maxDamage.
        /// </summary>
        public bool scaleDamageByIncomingDamage;
        public LeveledFloat maxDamage;

        public LeveledFloat successChance = new LeveledFloat();

        public override Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips(float level)
        {
            Dictionary < LeveledStatusEffect, string > dict = new Dictionary<LeveledStatusEffect, string>();

            foreach (var statusEffect in applyStatusEffects)
            {
                // Dictionary.Add throws if two entries yield an equal key.
                string tooltip = statusEffect.StatusEffect.GetTooltip(level, statusEffect.Lifetime.GetValue(level), !applyToAttacker);

                if (!string.IsNullOrEmpty(tooltip))
                {
                    dict.Add(statusEffect.GetLeveledStatusEffect(level), tooltip);
                }
            }

            return dict;
        }

        public override void OnEquip()
        {
            EnchantmentInstance.CharacterOwner.OnDamageEvent += OnDamage;
        }

        public override void OnUnequip()
        {
            EnchantmentInstance.CharacterOwner.OnDamageEvent -= OnDamage;
        }

        private void OnDamage(float damage, DamageContext context)
        {
            if (UnityEngine.Random.value > successChance.GetValue(EnchantmentInstance.Level))
            {
                return;
            }

            if (!context.ContainsFormFlags(filterIncomingDamageForm))
            {
                return;
            }

            if (applyToAttacker && context.attacker == null)
            {
                return;
            }

            // A non-empty list needs an attacking item, so the loops below never read a null item;
            // with both lists empty they do not run.
            if (blackListIncomingDamageWeapon.Count > 0 || whiteListIncomingDamageWeapon.Count > 0)
            {
                if (context.attackingItem == null)
                {
                    return;
                }
            }

            for (int i = 0; i < blackListIncomingDamageWeapon.Count; i++)
            {
                if (context.attackingItem.itemData.HasParentInChain(blackListIncomingDamageWeapon[i]))
                {
                    return;
                }
            }

            if (whiteListIncomingDamageWeapon.Count > 0)
            {
                bool passingAny = false;
                for (int i = 0; i < whiteListIncomingDamageWeapon.Count; i++)
                {
                    if (context.attackingItem.itemData.HasParentInChain(whiteListIncomingDamageWeapon[i]))
                    {
                        passingAny = true;
                        break;
                    }
                }

                if(!passingAny)
                {
                    return;
                }
            }

            CharacterBase target = applyToAttacker ? context.attacker : EnchantmentInstance.CharacterOwner;

            if(selectRandomStatusEffect && applyStatusEffects.Count > 0)
            {
                // Random.Range with ints excludes the upper bound, so the index is always valid;
                // null entries are skipped.
                var randomEffect = applyStatusEffects[UnityEngine.Random.Range(0, applyStatusEffects.Count)];
                if(randomEffect != null)
                {
                    target.ApplyEffect(randomEffect.GetLeveledStatusEffect(EnchantmentInstance.Level), EnchantmentInstance.CharacterOwner, StatusEffectVisibility.ShowEverywhere, true);
                }
            }
            else if(applyStatusEffects.Count > 0)
            {
                foreach(var statusEffect in applyStatusEffects)
                {
                    target.ApplyEffect(statusEffect.GetLeveledStatusEffect(EnchantmentInstance.Level), EnchantmentInstance.CharacterOwner, StatusEffectVisibility.ShowEverywhere, true);
                }
            }

            // In this method, damage alone is the incoming amount parameter and this.damage is the
            // field.
            float value = this.damage.GetValue(EnchantmentInstance.Level);
            // A per-level damage of zero or less skips damage entirely, even when scaling is on.
            if ( value> 0)
            {
                if(scaleDamageByIncomingDamage)
                {
                    // For example, a factor of 0.5 with 40 incoming and maxDamage 15 gives 0.5 ×
                    // 40 = 20, clamped to 15.
                    value = Mathf.Clamp(value * damage, 0, maxDamage.GetValue(EnchantmentInstance.Level));
                }

                DamageContext enchantmentDamageContext = new DamageContext(target, EnchantmentInstance.CharacterOwner, damageForm);

                // DamagePoint hits at the target's eye position; otherwise plain Damage is used.
                if (damagePoint)
                {
                    target.Stats.DamagePoint(value, target.EyePosition, enchantmentDamageContext);
                }
                else
                {
                    target.Stats.Damage(value, enchantmentDamageContext);
                }
            }
        }

        public override float GetAIValue(float level, CharacterBase owner = null)
        {
            return 0f;
        }
    }
}
