/*
 * Applies one configured status effect to the caster on cast. The same leveled effect supplies the
 * tooltip, the inventory hover hooks and an AI score.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class SelfStatusEffectSpellEffect : SpellEffect
    {
        [SerializeField] protected LeveledLeveledStatusEffect statusEffect;

        public override Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips(float level)
        {
            LeveledStatusEffect leveled = statusEffect.GetLeveledStatusEffect(level);

            float statusLevel = leveled.Level;
            float lifetime = leveled.Lifetime;

            var result = new Dictionary<LeveledStatusEffect, string>();
            result.Add(leveled, statusEffect.StatusEffect.GetTooltip(statusLevel, lifetime, true));

            return result;
        }

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            if (Owner != null)
            {
                // The owner is both target and source; with no owner, nothing happens.
                Owner.ApplyEffect(statusEffect.GetLeveledStatusEffect(Level), Owner);
            }
        }

        public override void OnHoverStateChange(bool hovered, float level)
        {
            // Each inner effect receives the hover state, with level and lifetime read at the
            // given spell level.
            foreach (var effect in statusEffect.StatusEffect.effects)
            {
                effect.OnInventoryHover(hovered, statusEffect.Level.GetValue(level), statusEffect.Lifetime.GetValue(level));
            }
        }

        public override float GetAIValue(float level, CharacterBase caster, IEffectable target = null)
        {
            CharacterBase targetAsCharacter = target as CharacterBase;

            if (targetAsCharacter == null)
            {
                return 0f;
            }

            StatusEffectInstance inst = targetAsCharacter.GetCurrentStatusEffect(statusEffect.StatusEffect);

            if (inst == null)
            {
                return 0f;
            }

            // Scores -1 when the target already has this effect at the same or a lower level, for
            // example active level 2 against cast level 3. A higher active level, no instance or a
            // non-character target all score 0.
            if (inst.level <= level)
            {
                return -1f;
            }

            return 0f;
        }
    }
}
