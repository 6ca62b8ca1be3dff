/*
 * Reacts to damage taken by the target. Each hit must pass a chance roll, a damage-form check, an
 * attacker check when needed, and the weapon black- and whitelist, which use the same ancestry
 * rules as ItemFilter. Then either the attacker or the target itself becomes the recipient. The
 * recipient gets one random or all listed status effects at this effect's Level, optional damage
 * and optional knockback. CreateState subscribes OnDamage and Remove unsubscribes it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class TriggerOnDamageEffect : Effect
    {
        /// <summary>
        /// The list of item data that prevents a trigger if the damaging agent is using said weapon.
        /// </summary>
        public List<Garrato.Item.ItemData> blackListIncomingDamageWeapon = new List<Garrato.Item.ItemData>();

        /// <summary>
        /// If not empty, only damage from a weapon in this list of item data can cause a trigger.
        /// </summary>
        public List<Garrato.Item.ItemData> whiteListIncomingDamageWeapon = new List<Garrato.Item.ItemData>();

        public DamageFormFlags filterIncomingDamageForm;
        /// <summary>
        /// Defaults to 1 at every level; Random.value never exceeds 1, so the roll below then
        /// always passes.
        /// </summary>
        public LeveledFloat successChance = new LeveledFloat();
        public bool applyToAttacker;

        [Header("Status Effect")]
        public List<LeveledLeveledStatusEffect> applyStatusEffects = new List<LeveledLeveledStatusEffect>();
        public bool selectRandomStatusEffect;

        [Header("Damage")]
        public LeveledFloat damage = new LeveledFloat();
        public LeveledFloat knockback = new LeveledFloat();
        public LeveledFloat maxDamage = new LeveledFloat();
        public DamageForm damageForm;
        public bool damagePoint;

        /// <summary>
        /// When set, the effect's damage acts as a multiplier on the incoming damage, capped by
        /// maxDamage; maxDamage is read only in this mode.
        /// </summary>
        public bool scaleDamageByIncomingDamage;

        public override void CreateState()
        {
            if (TargetCharacter == null)
            {
                return;
            }

            TargetCharacter.OnDamageEvent += OnDamage;
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0;
        }

        public override void Update()
        {
        }

        private void OnDamage(float damage, DamageContext context)
        {
            // The roll comes before the filters, so a chance of 0.25 triggers on about a quarter
            // of the hits that also pass them.
            if (Random.value > successChance.GetValue(Level))
            {
                return;
            }

            if (!context.ContainsFormFlags(filterIncomingDamageForm))
            {
                return;
            }

            // A missing attacker matters only when the attacker is the recipient.
            if (applyToAttacker && context.attacker == null)
            {
                return;
            }

            if (blackListIncomingDamageWeapon.Count > 0 || whiteListIncomingDamageWeapon.Count > 0)
            {
                // A hit with no attacking item fails once either weapon list has entries.
                if(context.attackingItem == null)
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

            if(whiteListIncomingDamageWeapon.Count > 0)
            {
                bool passesCheck = false;
                for (int i = 0; i < whiteListIncomingDamageWeapon.Count; i++)
                {
                    if (context.attackingItem.itemData.HasParentInChain(whiteListIncomingDamageWeapon[i]))
                    {
                        passesCheck = true;
                        break;
                    }
                }

                if (!passesCheck)
                {
                    return;
                }
            }

            CharacterBase character = applyToAttacker ? context.attacker : TargetCharacter;

            if (selectRandomStatusEffect && applyStatusEffects.Count > 0)
            {
                // Random.Range with int bounds excludes the upper one, so each index is equally
                // likely; a null entry picked here applies nothing.
                var effect = applyStatusEffects[Random.Range(0, applyStatusEffects.Count)];
                if(effect != null)
                {
                    // TargetCharacter is passed as the second argument even when the recipient is
                    // the attacker.
                    character.ApplyEffect(effect.GetLeveledStatusEffect(Level), TargetCharacter);
                }
            }
            else if (applyStatusEffects.Count > 0)
            {
                foreach (var effect in applyStatusEffects)
                {
                    character.ApplyEffect(effect.GetLeveledStatusEffect(Level), TargetCharacter);
                }
            }

            float dam = this.damage.GetValue(Level);
            if (dam > 0)
            {
                if (scaleDamageByIncomingDamage)
                {
                    // For example, damage 0.5 per point with 40 incoming damage and maxDamage 15
                    // gives 20, which is clamped to 15.
                    dam = Mathf.Clamp(dam * damage, 0, this.maxDamage.GetValue(Level));
                }

                var newContext = new DamageContext(character, TargetCharacter, this.damageForm);

                if (damagePoint)
                {
                    // DamagePoint is aimed at the recipient's own EyePosition.
                    character.Stats.DamagePoint(dam, character.EyePosition, newContext);
                }
                else
                {
                    character.Stats.Damage(dam, newContext);
                }
            }

            float k = knockback.GetValue(Level);
            if (k > 0)
            {
                // The direction runs from the target to the recipient, pushing an attacker away
                // from the target; when the recipient is the target itself, the vector is zero.
                var trans = character.transform.position - TargetCharacter.transform.position;
                character.Navigator?.Knockback(trans, k);
            }
        }

        public override void Remove()
        {
            if (TargetCharacter == null)
            {
                return;
            }

            // Unsubscribes the same method group, so it matches the handler added in CreateState.
            TargetCharacter.OnDamageEvent -= OnDamage;
        }
    }
}
