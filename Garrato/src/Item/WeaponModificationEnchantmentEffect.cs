/*
 * Links four modifier settings, for bleed chance, crit chance, stun chance and outgoing damage, to
 * the equipped weapon's modifier hooks while the enchantment is equipped. OnEquip calls
 * RegisterItem, which tests the equipped item against MeleeItem, ThrowingItem and BowItem and
 * passes the enchantment level and the matching hooks to each setting's TryRegister. OnUnequip
 * calls UnregisterItem, which makes the same type tests and hands the same hooks to TryUnregister.
 * An item of none of those types gets no modifiers.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Garrato.Item
{
    public class WeaponModificationEnchantmentEffect : EnchantmentEffect
    {
        /// <summary>
        /// Each setting starts as a fresh instance, so the register and unregister calls below have
        /// an object to work on even before anything is assigned to it.
        /// </summary>
        public GeneralCharacterModEffect.CharacterModFloat modifyBleedChance = new();
        public GeneralCharacterModEffect.CharacterModFloat modifyCritChance = new();
        public GeneralCharacterModEffect.CharacterModFloat modifyStunChance = new();
        public GeneralCharacterModEffect.CharacterModFloat modifyDamageOut = new();

        /// <summary>
        /// Equip and unequip have to be called on the same EquipItem, because UnregisterItem finds
        /// the hooks again by testing that item's type at unequip time.
        /// </summary>
        public override void OnEquip()
        {
            RegisterItem();
        }

        public override void OnUnequip()
        {
            UnregisterItem();
        }

        /// <summary>
        /// Reports zero for any level and owner.
        /// </summary>
        public override float GetAIValue(float level, CharacterBase owner = null)
        {
            return 0f;
        }

        /// <summary>
        /// Each block is checked on its own, so an item matching more than one type registers once
        /// per matching type.
        /// </summary>
        private void RegisterItem()
        {
            // Registration uses the current Level, which includes the owner's skill modifier, so
            // the modifiers reflect the level at equip time.
            if (EnchantmentInstance.EquipItem is MeleeItem item)
            {
                // The level is passed only at registration; the matching TryUnregister calls take
                // just the hook.
                modifyBleedChance.TryRegister(EnchantmentInstance.Level, item.ModifyBleedChance);
                modifyCritChance.TryRegister(EnchantmentInstance.Level, item.ModifyCritChance);
                modifyStunChance.TryRegister(EnchantmentInstance.Level, item.ModifyStunChance);
                // Damage uses the simple damage modifier hook of the item.
                modifyDamageOut.TryRegister(EnchantmentInstance.Level, item.ModifyDamageOutSimple);
            }

            // Throwing items get the same four settings, and their damage setting also goes to the
            // simple damage hook.
            if (EnchantmentInstance.EquipItem is ThrowingItem throwItem)
            {
                modifyBleedChance.TryRegister(EnchantmentInstance.Level, throwItem.ModifyBleedChance);
                modifyCritChance.TryRegister(EnchantmentInstance.Level, throwItem.ModifyCritChance);
                modifyStunChance.TryRegister(EnchantmentInstance.Level, throwItem.ModifyStunChance);
                modifyDamageOut.TryRegister(EnchantmentInstance.Level, throwItem.ModifyDamageOutSimple);
            }

            // A bow receives the modifiers on its own hooks, not on the arrows it fires.
            if (EnchantmentInstance.EquipItem is BowItem bowItem)
            {
                modifyBleedChance.TryRegister(EnchantmentInstance.Level, bowItem.ModifyBleedChance);
                modifyCritChance.TryRegister(EnchantmentInstance.Level, bowItem.ModifyCritChance);
                modifyStunChance.TryRegister(EnchantmentInstance.Level, bowItem.ModifyStunChance);
                modifyDamageOut.TryRegister(EnchantmentInstance.Level, bowItem.ModifyDamageOutSimple);
            }
        }

        /// <summary>
        /// This has to check the same types as RegisterItem, or a modifier stays attached after
        /// unequip.
        /// </summary>
        private void UnregisterItem()
        {
            // Mirrors the MeleeItem block of RegisterItem hook for hook, so each modifier added
            // there has a removal here.
            if (EnchantmentInstance.EquipItem is MeleeItem item)
            {
                modifyBleedChance.TryUnregister(item.ModifyBleedChance);
                modifyCritChance.TryUnregister(item.ModifyCritChance);
                modifyStunChance.TryUnregister(item.ModifyStunChance);
                modifyDamageOut.TryUnregister(item.ModifyDamageOutSimple);
            }

            if (EnchantmentInstance.EquipItem is ThrowingItem throwItem)
            {
                modifyBleedChance.TryUnregister(throwItem.ModifyBleedChance);
                modifyCritChance.TryUnregister(throwItem.ModifyCritChance);
                modifyStunChance.TryUnregister(throwItem.ModifyStunChance);
                modifyDamageOut.TryUnregister(throwItem.ModifyDamageOutSimple);
            }

            if (EnchantmentInstance.EquipItem is BowItem bowItem)
            {
                modifyBleedChance.TryUnregister(bowItem.ModifyBleedChance);
                modifyCritChance.TryUnregister(bowItem.ModifyCritChance);
                modifyStunChance.TryUnregister(bowItem.ModifyStunChance);
                modifyDamageOut.TryUnregister(bowItem.ModifyDamageOutSimple);
            }
        }
    }
}
