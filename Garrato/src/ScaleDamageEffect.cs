/*
 * Changes the target's incoming or outgoing damage for hits whose context has the configured
 * damage-form flags. The damage is multiplied by a leveled scale, then reduced by a leveled amount
 * capped by a leveled maximum. The handler is registered in CreateState and unregistered in Remove
 * on the modifier that isIncomingDamage selects.
 */
using UnityEngine;

namespace Garrato
{
    public class ScaleDamageEffect : Effect
    {
        public LeveledFloat scaleDamage = new LeveledFloat(1f);
        public LeveledFloat subtractDamage = new LeveledFloat(1f);
        public LeveledFloat maxSubtractDamage = new LeveledFloat(1f);

        public bool isIncomingDamage;

        public DamageFormFlags damageForm;

        public override void CreateState()
        {
            if (TargetCharacter == null)
                return;

            if (isIncomingDamage)
            {
                TargetCharacter.Stats.ModifyDamageIn.RegisterMod(OnDamage);
            }
            else
            {
                TargetCharacter.Stats.ModifyDamageOut.RegisterMod(OnDamage);
            }
        }

        private float OnDamage(float damage, DamageContext context)
        {
            // Damage without the configured form flags passes through unchanged.
            if (context.ContainsFormFlags(damageForm))
            {
                damage *= scaleDamage.GetValue(Level);
                // Example: damage 10 with scale 1.5 gives 15; a subtraction of 4 capped at 3
                // leaves 12.
                damage -= Mathf.Min(subtractDamage.GetValue(Level), maxSubtractDamage.GetValue(Level));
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
            if (TargetCharacter == null)
                return;

            if (isIncomingDamage)
            {
                TargetCharacter.Stats.ModifyDamageIn.UnregisterMod(OnDamage);
            }
            else
            {
                TargetCharacter.Stats.ModifyDamageOut.UnregisterMod(OnDamage);
            }
        }
    }
}
