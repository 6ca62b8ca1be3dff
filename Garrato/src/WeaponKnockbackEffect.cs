/*
 * Listens to the target's OnDamageCharacterEvent. When the damage has an attacker whose attacking
 * item passes weaponFilter, it knocks that attacker back along the vector from the attacker toward
 * the Applier's position. Remove unsubscribes the handler.
 */
using UnityEngine;

namespace Garrato
{
    public class WeaponKnockbackEffect : Effect
    {
        Garrato.Item.EquipItem currentItem;

        /// <summary>
        /// LeveledFloat(1, 1) yields 1 + level, so level 3 gives strength 4.
        /// </summary>
        public LeveledFloat knockbackStrength = new LeveledFloat(1, 1);
        public ItemFilter weaponFilter = new ItemFilter();

        public override void CreateState()
        {
            if (TargetCharacter == null)
            {
                return;
            }

            TargetCharacter.OnDamageCharacterEvent += OnDamage;
        }

        private void OnDamage(float damage, DamageContext context)
        {
            if (context.attacker == null)
            {
                return;
            }

            // With both filter lists empty, a hit with no attacking item still passes.
            if (!weaponFilter.PassesItemCheck(context.attackingItem))
            {
                return;
            }

            context.attacker.Navigator.Knockback(Applier.GetTransform().position - context.attacker.transform.position, knockbackStrength.GetValue(Level));
        }


        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0;
        }

        public override void Update()
        {
        }

        public override void Remove()
        {
            if (TargetCharacter == null)
            {
                return;
            }

            TargetCharacter.OnDamageCharacterEvent -= OnDamage;
        }
    }
}
