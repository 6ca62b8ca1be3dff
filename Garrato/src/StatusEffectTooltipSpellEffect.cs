/*
 * Builds tooltip text for each configured status effect at a given level, keyed by the leveled
 * status effect. Each tooltip uses the entry's lifetime at that level and the targetSelf flag.
 * Entries whose tooltip is null or empty are left out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class StatusEffectTooltipSpellEffect : SpellEffect
    {
        [SerializeField]
        protected List<LeveledLeveledStatusEffect> statusEffects = new List<LeveledLeveledStatusEffect>();
        [SerializeField]
        protected bool targetSelf;

        public override Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips(float level)
        {
            var toReturn = new Dictionary<LeveledStatusEffect, string>();
            foreach (var effect in statusEffects)
            {
                var tooltip = effect.StatusEffect.GetTooltip(level, effect.Lifetime.GetValue(level), targetSelf);
                if(!String.IsNullOrEmpty(tooltip))
                    toReturn.Add(effect.GetLeveledStatusEffect(level), tooltip);
            }
            return toReturn;
        }
    }
}
