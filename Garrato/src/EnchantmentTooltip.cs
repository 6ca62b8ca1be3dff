/*
 * Fills in an enchantment's tooltip template for a given level. Each variables entry points at one
 * effect of the enchantment by componentIndex, and StringTooltip.GetValueFromField rewrites the
 * working string with a value taken from that effect. Entries that point past the effect list are
 * logged and skipped. The "{level}" placeholder is then replaced with the level, and
 * StringTooltip.ApplyColors runs last on the finished text.
 */
using System.Collections.Generic;
using UnityEngine;

using Garrato.Item;

namespace Garrato
{
    [System.Serializable]
    public class EnchantmentTooltip
    {
        [TextArea][SerializeField]
        string tooltip;

        public List<TooltipEnchVar> variables;

        [System.Serializable]
        public class TooltipEnchVar : StringTooltip.TooltipVar
        {
            public bool isTargetSelf;
        }

        public string GetTooltip(float level, EnchantmentData enchantment)
        {
            string tooltipStr = tooltip;
            
            for (int i = 0; i < variables.Count; i++)
            {
                var varInfo = variables[i];

                if(enchantment.effects.Count <= varInfo.componentIndex)
                {
                    Debug.LogError($"Cannot find status index {varInfo.componentIndex} in spell {enchantment.name}");
                    continue;
                }

                var enchEffect = enchantment.effects[varInfo.componentIndex];
                tooltipStr = StringTooltip.GetValueFromField(
                    i, tooltipStr, enchEffect, varInfo, varInfo.isTargetSelf, level, level);
            }

            tooltipStr = tooltipStr.Replace("{level}", level.ToString());

            tooltipStr = StringTooltip.ApplyColors(tooltipStr);

            return tooltipStr;
        }
    }
}
