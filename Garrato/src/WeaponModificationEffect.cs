/*
 * Attaches four modifiers, for bleed chance, crit chance, stun chance and outgoing damage, to the
 * target's weapons that pass itemFilter. CreateState subscribes to the target's equip and unequip
 * events and then registers the current primary-hand item, which no equip event would report.
 * Remove unsubscribes and unregisters the primary-hand item. RegisterItem and UnregisterItem
 * mirror each other and check the melee, throwing and bow types with separate ifs, so an item
 * matching more than one type is handled once per match.
 */
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    public class WeaponModificationEffect : Effect
    {
        public ItemFilter itemFilter = new ItemFilter();

        public GeneralCharacterModEffect.CharacterModFloat modifyBleedChance = new GeneralCharacterModEffect.CharacterModFloat();
        public GeneralCharacterModEffect.CharacterModFloat modifyCritChance = new GeneralCharacterModEffect.CharacterModFloat();
        public GeneralCharacterModEffect.CharacterModFloat modifyStunChance = new GeneralCharacterModEffect.CharacterModFloat();
        public GeneralCharacterModEffect.CharacterModFloat modifyDamageOut = new GeneralCharacterModEffect.CharacterModFloat();

        public override void CreateState()
        {
            if (TargetCharacter != null)
            {
                TargetCharacter.OnEquip += RegisterItem;
                TargetCharacter.OnUnEquip += UnregisterItem;

                // Covers the item already in the primary hand; RegisterItem ignores null when the
                // hand is empty.
                RegisterItem(TargetCharacter.GetPrimaryHandItem());
            }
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
            if (TargetCharacter != null)
            {
                TargetCharacter.OnEquip -= RegisterItem;
                TargetCharacter.OnUnEquip -= UnregisterItem;

                // Unregisters whatever is in the primary hand at removal time.
                UnregisterItem(TargetCharacter.GetPrimaryHandItem());
            }
        }

        private void RegisterItem(BaseItem item)
        {
            if(item == null) { return; }

            if (!itemFilter.PassesItemCheck(item))
            {
                return;
            }

            if (item is MeleeItem melee)
            {
                // Level is read at the time of registration and passed along with a delegate to
                // the item's modifier method.
                modifyBleedChance.TryRegister(Level, melee.ModifyBleedChance);
                modifyCritChance.TryRegister(Level, melee.ModifyCritChance);
                modifyStunChance.TryRegister(Level, melee.ModifyStunChance);
                modifyDamageOut.TryRegister(Level, melee.ModifyDamageOutSimple);
            }

            if (item is ThrowingItem thrown)
            {
                modifyBleedChance.TryRegister(Level, thrown.ModifyBleedChance);
                modifyCritChance.TryRegister(Level, thrown.ModifyCritChance);
                modifyStunChance.TryRegister(Level, thrown.ModifyStunChance);
                modifyDamageOut.TryRegister(Level, thrown.ModifyDamageOutSimple);
            }

            if (item is BowItem bow)
            {
                modifyBleedChance.TryRegister(Level, bow.ModifyBleedChance);
                modifyCritChance.TryRegister(Level, bow.ModifyCritChance);
                modifyStunChance.TryRegister(Level, bow.ModifyStunChance);
                modifyDamageOut.TryRegister(Level, bow.ModifyDamageOutSimple);
            }
        }

        /// <summary>
        /// Runs the same filter as RegisterItem so that items never registered are skipped; editing
        /// the filter lists while an item is equipped can make the two checks disagree.
        /// </summary>
        private void UnregisterItem(BaseItem item)
        {
            if (item == null) { return; }

            if (!itemFilter.PassesItemCheck(item))
            {
                return;
            }

            if (item is MeleeItem melee)
            {
                // Delegates built from the same method on the same object compare equal in C#, so
                // these match the ones passed in RegisterItem.
                modifyBleedChance.TryUnregister(melee.ModifyBleedChance);
                modifyCritChance.TryUnregister(melee.ModifyCritChance);
                modifyStunChance.TryUnregister(melee.ModifyStunChance);
                modifyDamageOut.TryUnregister(melee.ModifyDamageOutSimple);
            }

            if (item is ThrowingItem thrown)
            {
                modifyBleedChance.TryUnregister(thrown.ModifyBleedChance);
                modifyCritChance.TryUnregister(thrown.ModifyCritChance);
                modifyStunChance.TryUnregister(thrown.ModifyStunChance);
                modifyDamageOut.TryUnregister(thrown.ModifyDamageOutSimple);
            }

            if (item is BowItem bow)
            {
                modifyBleedChance.TryUnregister(bow.ModifyBleedChance);
                modifyCritChance.TryUnregister(bow.ModifyCritChance);
                modifyStunChance.TryUnregister(bow.ModifyStunChance);
                modifyDamageOut.TryUnregister(bow.ModifyDamageOutSimple);
            }
        }
    }
}
