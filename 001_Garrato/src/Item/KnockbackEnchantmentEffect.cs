using System;
using UnityEngine;

namespace Garrato.Item
{
    [Serializable]
    public class KnockbackEnchantmentEffect : EnchantmentEffect
    {
        /// <summary>
        /// Default strength 500 with a per-level increase of 0; success chance 1 means every hit
        /// knocks back.
        /// </summary>
        public LeveledFloat knockbackStrength = new LeveledFloat(500f, 0f);
        public LeveledFloat successChance = new LeveledFloat(1f, 0f);

        EquipItem EquippedItem
        {
            get => EnchantmentInstance.EquipItem;
        }

        public override void OnEquip()
        {
            if(EquippedItem != null)
            {
                EquippedItem.OnDamageTarget += OnDamageTarget;
            }
        }

        public override void OnUnequip()
        {
            if (EquippedItem != null)
            {
                EquippedItem.OnDamageTarget -= OnDamageTarget;
            }
        }

        /// <summary>
        /// Projectiles subscribe to the same item event, so each live projectile adds one more
        /// handler until it is destroyed.
        /// </summary>
        public override void OnProjectileCreate(GameObject projectile)
        {
            if (EquippedItem != null)
            {
                EquippedItem.OnDamageTarget += OnDamageTarget;
            }
        }

        public override void OnProjectileDestroy(GameObject projectile)
        {
            if (EquippedItem != null)
            {
                EquippedItem.OnDamageTarget -= OnDamageTarget;
            }
        }

        private void OnDamageTarget(IDamagable target, DamageContext context)
        {
            if (EnchantmentInstance == null || successChance == null)
            {
                return;
            }

            // Uses <= so a chance of 1 always passes; a chance of 0 still passes when Random.value
            // returns exactly 0.
            if (UnityEngine.Random.value <= successChance.GetValue(EnchantmentInstance.Level))
            {
                if (target is CharacterBase character
                    && character != null
                    && character.Navigator != null)
                {
                    // Pushes the target directly away from the owner; the direction is not
                    // normalised, so its length is the distance between them.
                    Vector3 direction = character.transform.position - EnchantmentInstance.CharacterOwner.transform.position;
                    character.Navigator.Knockback(
                        direction, 
                        knockbackStrength.GetValue(EnchantmentInstance.Level)
                        );
                }
            }
        }

        public override float GetAIValue(float level, CharacterBase owner = null)
        {
            return 0f;
        }
    }
}
