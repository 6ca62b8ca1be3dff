/*
 * Enchantment effect that plays a visual effect where a bow's or arrow's projectile hits, passing
 * along the instance's owner. It subscribes on equip and unsubscribes on unequip, except that an
 * arrow already shot keeps its subscription.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityFx.Outline;

namespace Garrato.Item
{
    [System.Serializable]
    public class TriggerOnThrowingHitEnchantment : EnchantmentEffect
    {
        [SerializeField] private bool triggerOnlyHitCharacters;
        [SerializeField] private bool triggerOnlyHitSurface;

        [SerializeField] private VisualEffect effectOnTrigger;

        public override void OnUnequip()
        {
            if (EnchantmentInstance.EquipItem is BowItem bowItem)
            {
                bowItem.OnProjectileHitEvent -= OnHit;
            }
            else if (EnchantmentInstance.EquipItem is ArrowItem arrowItem)
            {
                // A shot arrow stays subscribed, so its impact after leaving the owner can still
                // play the effect.
                if (!arrowItem.IsShot)
                {
                    arrowItem.OnProjectileHitEvent -= OnHit;
                }
            }
        }
        public override void OnEquip()
        {
            if (EnchantmentInstance.EquipItem is BowItem bowItem)
            {
                bowItem.OnProjectileHitEvent += OnHit;
            }
            else if (EnchantmentInstance.EquipItem is ArrowItem arrowItem)
            {
                arrowItem.OnProjectileHitEvent += OnHit;
            }
        }

        private void OnHit(Vector3 position, IDamagable damagable, CharacterBase hitCharacter)
        {
            if (triggerOnlyHitCharacters && hitCharacter == null)
            {
                return;
            }

            // With both filters on, only hits that report a character and no damagable play the
            // effect.
            if (triggerOnlyHitSurface && damagable != null)
            {
                return;
            }

            effectOnTrigger.PlayEffect(position, EnchantmentInstance.CharacterOwner);
        }

        public override float GetAIValue(float level, CharacterBase owner = null)
        {
            // Adds nothing to EnchantmentData.GetAIValue's sum.
            return 0f;
        }
    }
}
