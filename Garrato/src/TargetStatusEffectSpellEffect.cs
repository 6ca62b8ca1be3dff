/*
 * Targets a character other than the owner along the camera ray, optionally limited by target
 * level. On cast it applies a list of leveled status effects from the owner.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class TargetStatusEffectSpellEffect : TargetGenericSpellEffect<CharacterBase>
    {
        public LeveledFloat targetDistance = new LeveledFloat(3);

        public bool enableSpellColoring;

        public List<LeveledLeveledStatusEffect> statusEffects = new List<LeveledLeveledStatusEffect>();

        /// <summary>
        /// The default of -1 turns the level cap off; only a positive value limits targets.
        /// </summary>
        public LeveledInt maxTargetLevel = new LeveledInt(-1);

        public VisualEffect visualEffectsOnHoldStart = new VisualEffect();
        public VisualEffect visualEffectsOnHoldStop = new VisualEffect();
        public VisualEffect visualEffectsOnHoldLoop = new VisualEffect();
        public VisualEffect visualEffectsOnCast = new VisualEffect();

        protected override float TargetDistance => targetDistance.GetValue(Level);

        protected override SpellEffectUtilities.GenericTargetter<CharacterBase> CreateTargetter()
        {
            var targetter = new SpellEffectUtilities.GenericTargetter<CharacterBase>();
            targetter.SetColor(enableSpellColoring ? spellData.Color : null);
            targetter.SetVisualEffects(visualEffectsOnHoldStart, visualEffectsOnHoldStop, visualEffectsOnHoldLoop);
            return targetter;
        }

        protected override void OnHoldTargetStart(CharacterBase target)
        {

        }

        protected override void OnHoldTargetStop(CharacterBase target)
        {

        }

        /// <summary>
        /// Example: with a cap of 5, a level 7 target is rejected and a level 5 target is allowed.
        /// The owner is always rejected.
        /// </summary>
        protected override bool AllowTarget(CharacterBase target)
        {
            if (maxTargetLevel.GetValue(Level) > 0 &&
                target.Stats.Level > maxTargetLevel.GetValue(Level))
            {
                return false;
            }
            return target != Owner;
        }

        /// <summary>
        /// Plays the cast effect at the target, tinted when coloring is on, then applies each
        /// status effect evaluated at the spell's Level with the owner as its source.
        /// </summary>
        protected override void OnCastTarget(CharacterBase target)
        {
            visualEffectsOnCast.PlayEffect(target.transform.position, enableSpellColoring ? spellData.Color : null);

            foreach(var effect in statusEffects)
            {
                target.ApplyEffect(effect.GetLeveledStatusEffect(Level), Owner);
            }
        }
    }
}
