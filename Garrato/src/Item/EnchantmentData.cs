/*
 * Defines an enchantment asset and a level-paired reference to it. The asset holds display data, a
 * list of effects serialized through Odin, and item filters. It builds per-item
 * EnchantmentInstance objects, merges the effects' tooltips, sums their AI values and decides
 * which item data it may apply to.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using System;
using Sirenix.Serialization;

namespace Garrato.Item
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Garrato/Item/Enchantment")]
    public class EnchantmentData : SerializedScriptableObject
    {
        public string enchantmentName;
        [Tooltip("If set, will display icon in tooltop")]
        public Sprite enchantmentIcon;
        public Color enchantmentIconColor;
        public bool showEnchantmentColor = true;
        public EnchantmentTooltip tooltip;
        public float moneyValue;
        [Tooltip("{0} used for item name")]
        public string itemNameModifier;

        public bool enableEnchantmentMesh;
        public bool enableCustomEnchantmentColor;
        public Color customEnchantmentColor;
        public int customEnchantmentColorImportance = -1;

        /// <summary>
        /// Unity's serializer skips this list and Odin serializes it instead, so it can hold
        /// different EnchantmentEffect subclasses.
        /// </summary>
        [NonSerialized, OdinSerialize, HideAllReferenceDrawer]
        public List<EnchantmentEffect> effects = new();

        /// <summary>
        /// Read only by TestTooltip, which logs the tooltip at this level.
        /// </summary>
        [SerializeField] private float testLevel = 1;
        public List<ItemData> baseItemDataFilterBlacklist;
        public List<ItemData> baseItemDataFilterWhitelist;

        public void TestTooltip()
        {
            UnityEngine.Debug.Log(tooltip.GetTooltip(testLevel, this));
        }

        public EnchantmentInstance CreateEnchantmentInstance(EquipItem item, float level, float visualLevel)
        {
            return new EnchantmentInstance(item, this, level, visualLevel);
        }
        public Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips(float level)
        {
            Dictionary<LeveledStatusEffect, string> tooltips = new();
            foreach (EnchantmentEffect t in effects)
            {
                foreach (KeyValuePair<LeveledStatusEffect, string> a in t.GetStatusEffectTooltips(level))
                {
                    // Dictionary.Add throws if two effects return the same status effect key.
                    tooltips.Add(a.Key, a.Value);
                }
            }
            return tooltips;
        }
        public string GetTooltip(float level)
        {
            return tooltip.GetTooltip(level, this);
        }
        /// <summary>
        /// Returns a value depending on how valuable this enchantment is.
        /// </summary>
        public float GetAIValue(float level, CharacterBase owner = null)
        {
            // Sums each effect's value at this level, so an enchantment with no effects is worth
            // 0.
            float value = 0;
            for (int i = 0; i < effects.Count; i++)
            {
                value += effects[i].GetAIValue(level, owner);
            }
            return value;
        }
        public bool SupportsItems(List<ItemData> items)
        {
            // Every item must pass SupportsItem, and an empty list returns true.
            foreach (ItemData item in items)
            {
                if (!SupportsItem(item))
                {
                    return false;
                }
            }
            return true;
        }
        public bool SupportsItem(BaseItem item)
        {
            return SupportsItem(item.itemData);
        }
        public bool SupportsItem(ItemData item)
        {
            // The blacklist wins: an item whose parent chain contains any blacklisted entry is
            // rejected before the whitelist is checked.
            for (int i = 0; i < baseItemDataFilterBlacklist.Count; i++)
            {
                if (item.HasParentInChain(baseItemDataFilterBlacklist[i]))
                {
                    return false;
                }
            }

            // An empty whitelist accepts everything not blacklisted; otherwise one matching entry
            // is enough. For example, with an empty blacklist and a whitelist holding one base
            // sword data, only items with that data in their chain return true.
            if (baseItemDataFilterWhitelist.Count == 0)
            {
                return true;
            }

            for (int i = 0; i < baseItemDataFilterWhitelist.Count; i++)
            {
                if (item.HasParentInChain(baseItemDataFilterWhitelist[i]))
                {
                    return true;
                }
            }

            return false;
        }
    }

    [System.Serializable]
    public class LeveledEnchantmentData
    {
        public EnchantmentData enchantment;
        public float level;
        public bool hidden;

        /// <summary>
        /// The empty constructor lets serializers and inspectors create entries. The two-argument
        /// constructor leaves hidden false.
        /// </summary>
        public LeveledEnchantmentData()
        {
        }

        public LeveledEnchantmentData(EnchantmentData enchantment, float level)
        {
            this.enchantment = enchantment;
            this.level = level;
        }
    }
}
