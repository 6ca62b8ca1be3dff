/*
 * Applies a leveled status effect when a chosen trigger fires: at equip, on each hit, while
 * aiming, or while unsheathed. OnEquip subscribes to the matching item or hand handler events, and
 * OnUnequip mirrors each subscription and removes any effect it placed on the owner. Effects from
 * equip, aim and unsheath are kept in selfStatusEffectInstance for later removal; hit effects go
 * to the owner or to the hit target by chance and are not tracked. For the hit trigger, isEquipped
 * and liveProjectileCount keep the item subscription alive until the item is unequipped and every
 * projectile is gone.
 */
using Garrato.Animation;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    [Serializable]
    public class StatusEffectEnchantmentEffect : EnchantmentEffect
    {
        public enum StatusEffectEnchantmentEffectEvent
        {
            OnEquip = 0,
            OnDamage = 1,
            OnAim = 2,
            OnUnSheath = 3,
        }

        /// <summary>
        /// Read only by the OnDamage path and the tooltip; every other trigger applies to the
        /// owner.
        /// </summary>
        public enum StatusEffectEnchantmentEffectTarget
        {
            Self = 0,
            Target = 1,
        }

        [SerializeField]
        private StatusEffectEnchantmentEffectEvent triggerEvent;
        [SerializeField]
        private StatusEffectEnchantmentEffectTarget target;
        
        [SerializeField]
        private LeveledFloat successChance = new LeveledFloat(1f, 0f);
        /// <summary>
        /// Used instead of successChance when the item is an ArrowItem or a ThrowingItem.
        /// </summary>
        [SerializeField]
        private LeveledFloat successChanceProjectile = new LeveledFloat(1f, 0f);

        [Space]
        
        [SerializeField]
        private LeveledLeveledStatusEffect statusEffect;

        /// <summary>
        /// Passed to ApplyEffect for every application, on the owner or on the target.
        /// </summary>
        [SerializeField]
        private StatusEffectVisibility visibility = StatusEffectVisibility.ShowEverywhere;

        [SerializeField]
        private bool hideEnchantmentTooltip;

        /// <summary>
        /// Holds only the latest self application from equip, aim or unsheath; OnDamage self
        /// effects are never stored here, so RemoveStatusEffectFromSelf does not remove them.
        /// </summary>
        private StatusEffectInstance selfStatusEffectInstance;

        private int liveProjectileCount;
        private bool isEquipped;

        EquipItem EquippedItem
        {
            get => EnchantmentInstance.EquipItem;
        }

        /// <summary>
        /// Null unless the item is a PrimaryHandItem; the two casts below are null when the handler
        /// is not of that kind.
        /// </summary>
        ItemHandStateHandler HandStateHandler
        {
            get => (EnchantmentInstance.EquipItem as PrimaryHandItem)?.stateHandler;
        }

        AimingItemHandStateHandler AimingItemHandStateHandler
        {
            get => HandStateHandler as AimingItemHandStateHandler;
        }

        MeleeHandStateHandler MeleeHandStateHandler
        {
            get => HandStateHandler as MeleeHandStateHandler;
        }

        public override Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips(float level)
        {
            Dictionary<LeveledStatusEffect, string> dict = new Dictionary<LeveledStatusEffect, string>();

            // Hidden tooltips yield an empty dictionary.
            if (hideEnchantmentTooltip)
            {
                return new Dictionary<LeveledStatusEffect, string>();
            }

            // Only a hit effect landing on the target passes false as the final tooltip argument;
            // all other setups pass true.
            bool appliedToTarget = triggerEvent == StatusEffectEnchantmentEffectEvent.OnDamage
                && target == StatusEffectEnchantmentEffectTarget.Target;

            string tooltip = statusEffect.StatusEffect.GetTooltip(
                statusEffect.Level.GetValue(level),
                statusEffect.Lifetime.GetValue(level),
                !appliedToTarget);

            if (!string.IsNullOrEmpty(tooltip))
            {
                dict.Add(statusEffect.GetLeveledStatusEffect(level), tooltip);
            }

            return dict;
        }

        /// <summary>
        /// Ends the aim effect whatever the aim outcome.
        /// </summary>
        private void OnAimStopEvent(bool success)
        {
            RemoveStatusEffectFromSelf();
        }

        public override void OnEquip()
        {
            isEquipped = true;

            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnEquip)
            {
                ApplyStatusEffectToSelf();
            }

            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnDamage && EquippedItem != null)
            {
                // Removing before adding avoids a second subscription when projectiles kept the
                // handler alive through an unequip and a re-equip.
                EquippedItem.OnDamageTarget -= OnDamageTarget;
                EquippedItem.OnDamageTarget += OnDamageTarget;
            }

            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnAim)
            {
                // A melee handler takes precedence; OnUnequip checks in the same order, so it
                // removes the same pair.
                if (MeleeHandStateHandler != null)
                {
                    MeleeHandStateHandler.OnHoldStartEvent += ApplyStatusEffectToSelf;
                    MeleeHandStateHandler.OnHoldStopEvent += OnAimStopEvent;
                }
                else if (AimingItemHandStateHandler != null)
                {
                    AimingItemHandStateHandler.OnAimStartEvent += ApplyStatusEffectToSelf;
                    AimingItemHandStateHandler.OnAimStopEvent += OnAimStopEvent;
                }
            }

            // Nothing is applied at equip even when the item is already drawn; the effect waits
            // for the next unsheath event and ends when sheathing completes.
            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnUnSheath && HandStateHandler != null)
            {
                HandStateHandler.OnUnsheathEvent += ApplyStatusEffectToSelf;
                HandStateHandler.OnSheathCompletedEvent += RemoveStatusEffectFromSelf;
            }
        }

        public override void OnUnequip()
        {
            isEquipped = false;

            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnEquip)
            {
                RemoveStatusEffectFromSelf();
            }

            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnDamage && EquippedItem != null)
            {
                // The handler stays subscribed while a projectile is alive or a bow is throwing,
                // so that projectiles still in flight can apply effects after unequip.
                if (liveProjectileCount == 0 && !(EquippedItem is BowItem bow && bow.IsThrowing))
                {
                    EquippedItem.OnDamageTarget -= OnDamageTarget;
                }
            }

            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnAim)
            {
                if (MeleeHandStateHandler != null)
                {
                    MeleeHandStateHandler.OnHoldStartEvent -= ApplyStatusEffectToSelf;
                    MeleeHandStateHandler.OnHoldStopEvent -= OnAimStopEvent;
                }
                else if (AimingItemHandStateHandler != null)
                {
                    AimingItemHandStateHandler.OnAimStartEvent -= ApplyStatusEffectToSelf;
                    AimingItemHandStateHandler.OnAimStopEvent -= OnAimStopEvent;
                }

                // Removed on unequip too, since the unsubscribed stop handler can no longer remove
                // it.
                RemoveStatusEffectFromSelf();
            }

            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnUnSheath)
            {
                if (HandStateHandler != null)
                {
                    HandStateHandler.OnUnsheathEvent -= ApplyStatusEffectToSelf;
                    HandStateHandler.OnSheathCompletedEvent -= RemoveStatusEffectFromSelf;
                }

                RemoveStatusEffectFromSelf();
            }
        }

        /// <summary>
        /// Each projectile keeps the single subscription alive until the last one is destroyed.
        /// </summary>
        public override void OnProjectileCreate(GameObject projectile)
        {
            // Counted only for the hit trigger; other triggers ignore projectiles.
            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnDamage && EquippedItem != null)
            {
                liveProjectileCount++;
                EquippedItem.OnDamageTarget -= OnDamageTarget;
                EquippedItem.OnDamageTarget += OnDamageTarget;
            }
        }

        public override void OnProjectileDestroy(GameObject projectile)
        {
            if (triggerEvent == StatusEffectEnchantmentEffectEvent.OnDamage && EquippedItem != null)
            {
                if (liveProjectileCount > 0)
                {
                    liveProjectileCount--;
                }

                // For example, fire two arrows and then unequip: the count drops from 2 to 1 to 0,
                // and the second destroy unsubscribes.
                if (liveProjectileCount == 0 && !isEquipped)
                {
                    EquippedItem.OnDamageTarget -= OnDamageTarget;
                }
            }
        }

        private void OnDamageTarget(IDamagable target, DamageContext context)
        {
            if (EnchantmentInstance == null)
            {
                return;
            }

            // Arrows and throwing items roll against the projectile chance; for example, 0.25
            // passes roughly one hit in four.
            LeveledFloat successChanceUsed = EnchantmentInstance.EquipItem is ArrowItem || EnchantmentInstance.EquipItem is ThrowingItem ? successChanceProjectile : successChance;

            // Strict comparison, so a chance of 0 never passes.
            if (UnityEngine.Random.value < successChanceUsed.GetValue(EnchantmentInstance.Level))
            {
                if (this.target == StatusEffectEnchantmentEffectTarget.Self)
                {
                    // Not stored in selfStatusEffectInstance, so no unequip or sheath removes it.
                    ApplyStatusEffect(EnchantmentInstance.CharacterOwner, EnchantmentInstance.CharacterOwner);
                }

                // Targets that are not IEffectable receive nothing.
                if (this.target == StatusEffectEnchantmentEffectTarget.Target && target is IEffectable)
                {
                    ApplyStatusEffect(target as IEffectable, EnchantmentInstance.CharacterOwner);
                }
            }
        }

        private void RemoveStatusEffectFromSelf()
        {
            if (selfStatusEffectInstance != null)
            {
                EnchantmentInstance.CharacterOwner.RemoveEffect(selfStatusEffectInstance);
            }
            // Cleared even when nothing was stored, so a second call does nothing.
            selfStatusEffectInstance = null;
        }

        private StatusEffectInstance ApplyStatusEffect(IEffectable target, IEffectable applier)
        {
            // Returns null without a target or an effect; through ApplyStatusEffectToSelf, that
            // also clears selfStatusEffectInstance.
            if(target == null ||
                statusEffect == null)
            {
                return null;
            }

            return target.ApplyEffect(
                    statusEffect.GetLeveledStatusEffect(EnchantmentInstance.Level), applier, visibility, false);
        }

        private void ApplyStatusEffectToSelf()
        {
            selfStatusEffectInstance = ApplyStatusEffect(EnchantmentInstance.CharacterOwner, EnchantmentInstance.CharacterOwner);
        }

        public override float GetAIValue(float level, CharacterBase owner = null)
        {
            // No configured effect counts as zero AI value.
            var leveledEffect = statusEffect?.GetLeveledStatusEffect(level);
            if (leveledEffect == null)
            {
                return 0f;
            }

            return leveledEffect.StatusEffect.GetAIValue(level, owner);
        }
    }
}
