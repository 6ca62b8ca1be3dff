/*
 * Pushes damaged characters away from the enchantment's owner, with a per-level chance and
 * strength. It listens to the equipped item's OnDamageTarget event, subscribing on equip and again
 * on each projectile creation. The isEquipped flag and the liveProjectiles count together decide
 * when to unsubscribe. That happens only once the item is unequipped and no projectile is left, so
 * projectiles still in flight can knock back after unequip.
 */
using System;
using UnityEngine;

namespace Garrato.Item
{
    [Serializable]
    public class KnockbackEnchantmentEffect : EnchantmentEffect
    {
        public LeveledFloat knockbackStrength = new LeveledFloat(500f, 0f);
        public LeveledFloat successChance = new LeveledFloat(1f, 0f);

        [NonSerialized]
        private bool isEquipped;
        [NonSerialized]
        private int liveProjectiles;

        EquipItem EquippedItem
        {
            get => EnchantmentInstance.EquipItem;
        }

        public override void OnEquip()
        {
            isEquipped = true;
            if(EquippedItem != null)
            {
                // Removing before adding keeps a single subscription, so repeated OnEquip or
                // projectile calls never make one hit knock back twice.
                EquippedItem.OnDamageTarget -= OnDamageTarget;
                EquippedItem.OnDamageTarget += OnDamageTarget;
            }
        }

        public override void OnUnequip()
        {
            isEquipped = false;
            // While projectiles are alive the handler stays subscribed; OnProjectileDestroy
            // removes it when the last one is gone.
            if (EquippedItem != null && liveProjectiles == 0)
            {
                EquippedItem.OnDamageTarget -= OnDamageTarget;
            }
        }

        /// <summary>
        /// Projectiles share a single handler on the item event, which stays subscribed while
        /// any projectile is alive or the item is equipped.
        /// </summary>
        public override void OnProjectileCreate(GameObject projectile)
        {
            liveProjectiles++;
            if (EquippedItem != null)
            {
                EquippedItem.OnDamageTarget -= OnDamageTarget;
                EquippedItem.OnDamageTarget += OnDamageTarget;
            }
        }

        public override void OnProjectileDestroy(GameObject projectile)
        {
            // Clamped at zero so an unmatched destroy call cannot push the count negative and
            // delay the unsubscribe.
            liveProjectiles = Math.Max(0, liveProjectiles - 1);
            if (EquippedItem != null && !isEquipped && liveProjectiles == 0)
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

            // A chance of 1 passes every hit; a chance of 0.5 passes about half of them.
            if (UnityEngine.Random.value <= successChance.GetValue(EnchantmentInstance.Level))
            {
                if (target is CharacterBase character
                    && character != null
                    && character.Navigator != null)
                {
                    // Points from the owner's position to the target's; its length is their
                    // distance, since it is not normalized here.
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
