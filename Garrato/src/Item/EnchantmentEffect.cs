/*
 * The base for enchantment behaviours. Init stores the owning enchantment instance, and every
 * equip, visual and projectile hook does nothing by default, so subclasses override only the hooks
 * they need.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    [Serializable]
    public abstract class EnchantmentEffect
    {
        #region Common
        protected EnchantmentInstance EnchantmentInstance { get; private set; }
        public virtual void Init(EnchantmentInstance instance)
        {
            EnchantmentInstance = instance;
        }
        public virtual void OnUnequip() { }
        public virtual void OnEquip() { }
        public virtual void OnApplyToVisual(GameObject visual) { }
        public virtual void OnUnApplyToVisual(GameObject visual) { }
        public virtual void OnProjectileCreate(GameObject projectile) { }
        public virtual void OnProjectileDestroy(GameObject projectile) { }

        /// <summary>
        /// Each subclass must supply a numeric value used for AI scoring at the given level.
        /// </summary>
        public abstract float GetAIValue(float level, CharacterBase owner = null);

        public virtual Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips(float level)
        {
            // By default there are no tooltips, and each call returns a new empty dictionary.
            return new Dictionary<LeveledStatusEffect, string>();
        }

        #endregion
    }
}
