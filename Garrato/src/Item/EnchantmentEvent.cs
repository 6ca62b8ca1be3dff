/*
 * Defines enchantment triggers that call a stored action with a target character. Init configures
 * an event. After that, OnEquip hooks it to the item, either firing once for the owner or
 * subscribing to the hand item's damage event, and OnUnequip unhooks it.
 */
using System;
using UnityEngine;

namespace Garrato.Item
{
    public abstract class EnchantmentEvent
    {
        private Action<CharacterBase> onTrigger;
        protected EnchantmentInstance enchantmentInstance;

        public abstract void OnEquip(BaseItem item);
        public abstract void OnUnequip(BaseItem item);
        /// <summary>
        /// Copies carry only configuration fields, so the callback and instance must be supplied
        /// again through Init.
        /// </summary>
        public abstract EnchantmentEvent Copy();

        public void Init(Action<CharacterBase> onTrigger, EnchantmentInstance enchantmentInstance)
        { 
            this.onTrigger = onTrigger;
            this.enchantmentInstance = enchantmentInstance;
        }

        protected void TriggerEvent(CharacterBase target)
        {
            onTrigger?.Invoke(target);
        }
    }

    public class OnEquipEnchantmentEvent : EnchantmentEvent
    {
        public override void OnEquip(BaseItem item)
        {
            // Fires once per equip on the instance's owner, which may be null.
            TriggerEvent(enchantmentInstance.CharacterOwner);
        }

        public override void OnUnequip(BaseItem item)
        {
            
        }

        public override EnchantmentEvent Copy()
        {
            return new OnEquipEnchantmentEvent();
        }
    }

    public class OnHitEnchantmentEvent : EnchantmentEvent
    {
        public EnchantmentTarget target;

        public override void OnEquip(BaseItem item)
        {
            if (item is not HandItem hand)
            {
                return;
            }

            // Non-hand items are ignored. Each OnEquip must be matched by an OnUnequip, or the
            // handler fires once for every extra subscription.
            hand.OnDamageTarget += OnDamageTarget;
        }

        public override void OnUnequip(BaseItem item)
        {
            if (item is not HandItem hand)
            {
                return;
            }

            hand.OnDamageTarget -= OnDamageTarget;
        }

        public override EnchantmentEvent Copy()
        {
            return new OnHitEnchantmentEvent() { target = target};
        }

        private void OnDamageTarget(IDamagable target, DamageContext context)
        {
            if (this.target == EnchantmentTarget.Owner)
            {
                TriggerEvent(enchantmentInstance.CharacterOwner);  
            }
            else
            {
                // A damaged object that is not a CharacterBase is passed on as null.
                TriggerEvent(target as CharacterBase);
            }
        }

        public enum EnchantmentTarget
        {
            Owner,
            Target
        }
    }
}
