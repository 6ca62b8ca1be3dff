/*
 * The base for hand-held items that are driven by a hand-state handler. OnEquip clones the handler
 * from the item data and binds it to the character and item. It then registers the handler's
 * update loop, subscribes DamageIn to the character's damage event and adds the movement-speed
 * modifier. OnUnEquip undoes those registrations. Quick use and quick selection equip the item and
 * unsheath it. Subclasses override the damage, speed and sheath hooks.
 */
using System;
using System.Collections.Generic;
using Garrato.Animation;
using Garrato.Avatar;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.Item
{
    public class PrimaryHandItem : HandItem, IQuickslotItem
    {
        [SerializeField]
        public new PrimaryHandItemData itemData
        {
            get => (PrimaryHandItemData) m_itemData;
            set => m_itemData = value;
        }

        /// <summary>
        /// MeleeItem.CalculateDamage runs the context stack first and the simple stack second.
        /// </summary>
        public EventStack<float, DamageContext> ModifyDamageOut = new EventStack<float, DamageContext>();
        public EventStack<float> ModifyDamageOutSimple = new EventStack<float>();

        public ItemHandStateHandler stateHandler;

        /// <summary>
        /// By default only the player can quick-use.
        /// </summary>
        public virtual bool EnableQuickUse(bool isPlayer)
        {
            return isPlayer;
        }

        public virtual float GetTotalQuickUseCooldownDuration()
        {
            return 0f;
        }

        /// <summary>
        /// The item is unsheathed only when the equip succeeds. onComplete runs and true is
        /// returned even when equipping failed.
        /// </summary>
        public virtual bool TriggerQuickUse(Action onComplete)
        {
            if (!equipped)
            {
                if (Equip(false))
                {
                    stateHandler.UnSheath();
                }
            }

            onComplete?.Invoke();
            return true;
        }

        /// <summary>
        /// When the item is already equipped, this returns without calling onComplete.
        /// </summary>
        public virtual void TriggerQuickSelection(Action onComplete)
        {
            if (equipped) return;

            if (Equip(false))
            {
                stateHandler.UnSheath();
            }
            
            onComplete?.Invoke();
        }

        public virtual float ModifyDamageIn(float damage, DamageContext context)
        {
            return damage;
        }

        protected virtual void DamageIn(float finalDamage, DamageContext context)
        {
        }

        public override void OnEquip(bool mute)
        {
            // Without a handler the item logs an error and stops, and nothing else is set up,
            // including base.OnEquip.
            if (itemData.handStateHander.Get() == null)
            {
                Debug.LogError("Hand Item's handstate handler is null");
                return;
            }

            // Instantiate clones the handler asset, so each equip gets its own handler state.
            stateHandler = UnityEngine.Object.Instantiate(itemData.handStateHander.Get());
            stateHandler.SetCharacter(Character);
            stateHandler.SetItem(this);
            stateHandler.Enable();

            // Registers the handler's update loop; OnUnEquip removes it again.
            CoroutineManager.RegisterUpdateLoop(stateHandler.Update);

            Character.TriggerHandStateHandlerChange(stateHandler);

            Character.OnDamageEvent += DamageIn;

            // The base equip runs after the handler and damage subscription exist, and the speed
            // modifier is registered last.
            base.OnEquip(mute);

            Character.Stats.ModifyBaseSpeed.RegisterMod(ModifyMovementSpeed);
        }

        public override void OnUnEquip(bool mute)
        {
            // The current animator handler is refreshed and disabled before the base unequip, then
            // refreshed again after it.
            if (Character?.avatar.characterAnimator != null &&
                Character.avatar.characterAnimator.GetCurrentHandler() != null)
            {
                Character.avatar.characterAnimator.GetCurrentHandler().UpdateValues();
                Character.avatar.characterAnimator.GetCurrentHandler().Disable();
            }

            base.OnUnEquip(mute);

            // A null owner returns before unsubscribing anything.
            if (Character == null) return;
            Character.OnDamageEvent -= DamageIn;

            if (Character.avatar.characterAnimator != null &&
                Character.avatar.characterAnimator.GetCurrentHandler() != null)
            {
                Character.avatar.characterAnimator.GetCurrentHandler().UpdateValues();
            }

            if (stateHandler != null)
            {
                CoroutineManager.UnregisterUpdateLoop(stateHandler.Update);
                stateHandler.Disable();
            }

            Character.Stats.ModifyBaseSpeed.UnregisterMod(ModifyMovementSpeed);
        }
        
        public override List<ItemSlotType> GetSlots()
        {
            // Two-handed items take both weapon slots.
            if (itemData.twoHanded.Get())
                return new List<ItemSlotType>() { ItemSlotType.Weapon, ItemSlotType.AltWeapon };
            else
                return new List<ItemSlotType>() { ItemSlotType.Weapon };
        }
        
        public override bool UseMultipleSlots()
        {
            return true;
        }

        protected override string GetHandBone()
        {
            if (itemData.attachToRighthand.Get())
                return "righthand";
            else
                return "lefthand";
        }

        /// <summary>
        /// Precondition: the item must have been equipped so that stateHandler is set.
        /// </summary>
        protected override bool IsSheathed()
        {
            return stateHandler.state == ItemHandStateHandler.State.Sheathed;
        }

        public override void Sheath()
        {
            base.Sheath();
        }

        public virtual void AutoAttack(float aimTime = 1)
        {
            // Precondition: the inventory owner must be a NonPlayerCharacter. The attack runs as
            // that NPC's delayed coroutine.
            var npc = (NonPlayerCharacter) inventory.OwnerChar;
            npc.StartCoroutine(npc.AutoAttackDelayed(this, aimTime));
        }

        protected override string GetAttachedBoneID()
        {
            // While sheathed, the item attaches to the data's sheath hook; otherwise it uses the
            // base bone.
            if (stateHandler.state == ItemHandStateHandler.State.Sheathed)
            {
                return itemData.sheathHook.Get().ToString();
            }
            else
            {
                return base.GetAttachedBoneID();
            }
        }

        protected virtual float ModifyMovementSpeed(float speed)
        {
            return speed;
        }

        /// <summary>
        /// Returns 0 when there is no effect. Otherwise it returns the negated total delta of the
        /// first effect, which must be a ModPerSecondEffect, at the level times the multiplier; for
        /// example, a delta of -30 gives 30.
        /// </summary>
        protected static float CalculateBleedDamage(LeveledStatusEffect statusEffect, float levelMultiplier)
        {
            if (statusEffect.StatusEffect == null)
            {
                return 0;
            }
            return -(statusEffect.StatusEffect.effects[0] as ModPerSecondEffect).GetTotalDelta(null, statusEffect.Level * levelMultiplier, false, false);
        }
    }
}
