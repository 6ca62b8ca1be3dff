/*
 * Scales the target's incoming or outgoing damage by how full one of its stats is. CreateState
 * registers OnDamage on the damage-in or damage-out modifier, and Remove unregisters it from the
 * one that isIncomingDamage selects at that time. The flag therefore has to stay the same between
 * the two calls.
 */
namespace Garrato
{
    public class ScaleDamageByStatEffect : Effect
    {
        public LeveledFloat scaleDamage = new LeveledFloat(1f);

        /// <summary>
        /// Selects the incoming-damage modifier when true and the outgoing one when false.
        /// </summary>
        public bool isIncomingDamage;

        public ModPerSecondEffect.StatType statType;
        public bool invertStatValue = false;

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

        /// <summary>
        /// The fill is read on every damage event, so the scale follows the stat as it changes.
        /// </summary>
        private float OnDamage(float damage, DamageContext context)
        {
            // Without inversion the factor is the fill fraction;
            // inverted it is one minus fill, e.g. 25% health gives 0.75.
            var fill = GetStat(TargetCharacter).Percentage;
            var effect = invertStatValue ? 1f - fill : fill;
            // Full scale at a full stat, or with inversion at an empty one, e.g. scale 2 at 25%
            // health with inversion gives 1.5 times damage.
            float scale = scaleDamage.GetValue(Level) * effect;
            damage *= scale;
            return damage;
        }

        /// <summary>
        /// Any stat type that is not health, mana or stamina maps to breath.
        /// </summary>
        private CharMaxedStatValue GetStat(CharacterBase character)
        {
            if (statType == ModPerSecondEffect.StatType.Health)
                return character.Stats.health;
            else if (statType == ModPerSecondEffect.StatType.Mana)
                return character.Stats.mana;
            else if (statType == ModPerSecondEffect.StatType.Stamina)
                return character.Stats.stamina;
            else
                return character.Stats.breath;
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
