/*
 * Adds its listed enchantments to the hand item when the component is enabled and removes them
 * when it is disabled, running the base OnEnable first.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    public class EnchantItemComponent : SimpleHandItemComponent
    {
        public List<LeveledEnchantmentData> enchantments = new();
        public bool isHidden = true;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (handItem != null)
            {
                foreach (LeveledEnchantmentData enchantmentData in enchantments)
                {
                    // Every entry uses this component's isHidden, not the entry's own hidden flag.
                    // Removal matches by enchantment data only, so the level plays no part there.
                    handItem.AddEnchantment(enchantmentData.enchantment, enchantmentData.level, isHidden, true);
                }
            }
        }

        private void OnDisable()
        {
            if (handItem != null)
            {
                foreach (LeveledEnchantmentData enchantmentData in enchantments)
                {
                    handItem.RemoveEnchantment(enchantmentData.enchantment);
                }
            }
        }
    }
}
