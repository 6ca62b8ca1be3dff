/*
 * Boosts outgoing damage of one damage form on repeated hits. Each matching hit is multiplied by a
 * base factor plus a per-hit bonus times the current hit count, and the count then grows up to a
 * level-based cap. The count and last victim persist between hits in this instance, and
 * resetOnHitOther restarts the streak when a different victim is struck.
 */
using Garrato.Nodes;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using Sirenix.Utilities;
using UnityEngine;

namespace Garrato
{
    public class ComboHitEffect : Effect
    {
        public LeveledFloat scaleDamageBase = new LeveledFloat(1, 1);
        public LeveledFloat scaleDamagePerHit = new LeveledFloat(1, 1);
        public LeveledInt maxScaleHits = new LeveledInt(1,1);

        public DamageForm damageForm;

        public bool resetOnHitOther;

        /// <summary>
        /// Only updated when resetOnHitOther is set; otherwise the streak runs across all victims.
        /// </summary>
        private CharacterBase lastHit;
        private int hitCount = 0;

        public override void CreateState()
        {
            if (TargetCharacter == null) { return; }

            TargetCharacter.Stats.ModifyDamageOut.RegisterMod(OnDamage);
        }

        private float OnDamage(float damage, DamageContext context)
        {
            if (context.damageForm != damageForm)
            {
                return damage;
            }

            if (context.victim == null)
            {
                return damage;
            }

            // A new victim resets the count before scaling, so the first hit on it gets only the
            // base factor.
            if (resetOnHitOther && lastHit != context.victim)
            {
                lastHit = context.victim;
                hitCount = 0;
            }

            // Example: base 1, per-hit 0.5, hitCount 2, damage 10 gives 10 * (1 + 1) = 20.
            damage = damage * (scaleDamageBase.GetValue(Level) + (hitCount * scaleDamagePerHit.GetValue(Level)));

            // With a cap of 3 the count stops at 3, so the factor stops growing at base + 3 *
            // per-hit.
            if (hitCount + 1 <= maxScaleHits.GetValue(Level))
            {
                hitCount += 1;
            }

            return damage;
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {

        }

        public override void Remove()
        {
            if (TargetCharacter == null) { return; }
            TargetCharacter.Stats.ModifyDamageOut.UnregisterMod(OnDamage);
        }
    }
}
