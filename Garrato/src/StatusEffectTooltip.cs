/*
 * Builds tooltip text by filling in placeholders in an authored template. Each variable reads a
 * value from the effect at its componentIndex through StringTooltip. Then {level}, {lifetime} and
 * {target} are replaced, the last two in colours taken from GarratoMasterData. A [lif ...] section
 * is kept without its brackets only when lifetime is positive, and ApplyColors runs last.
 */
using Garrato.Reflection;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class StatusEffectTooltip
    {
        [SerializeField, TextArea]
        private string tooltip;
        public List<StringTooltip.TooltipVar> variables;


        public string GetTooltip(float level, float lifetime, bool isTargetSelf, StatusEffectData statusEffect)
        {
            string tooltip = this.tooltip;
            for (int i = 0; i < variables.Count; i++)
            {
                var currentVariable = variables[i];
                // An index past the end of the effects list logs an error and skips that variable,
                // leaving its placeholder in the text.
                if (statusEffect.effects.Count <= currentVariable.componentIndex)
                {
                    Debug.LogError($"Cannot find status index {currentVariable.componentIndex} in spell {statusEffect.name}");
                    continue;
                }


                Effect effectTarget = statusEffect.effects[currentVariable.componentIndex];
                tooltip = StringTooltip.GetValueFromField(i, tooltip, effectTarget, currentVariable, isTargetSelf, level, new object[] { level, lifetime });
            }

            string durationColorCode = "#" + ColorUtility.ToHtmlStringRGB(GarratoMasterData.Instance.tooltipDurationColor);
            string tartgetColorCode = "#" + ColorUtility.ToHtmlStringRGB(GarratoMasterData.Instance.tooltipTargetColor);
            tooltip = tooltip.Replace("{level}", level.ToString());
            // Example: a lifetime of 5 becomes "5 Seconds" inside a colour tag.
            tooltip = tooltip.Replace("{lifetime}", $"<color={durationColorCode}>{lifetime} Seconds</color>");
            tooltip = tooltip.Replace("{target}", "<color=" + tartgetColorCode + ">" + (isTargetSelf ? "Self" : "Target") + "</color>");


            if (lifetime > 0)
            {
                // The greedy (.*) runs from the first "[lif " to the last "]" on the same line, so
                // "[lif lasts 5s]" becomes "lasts 5s", and two sections on one line are matched as
                // one.
                tooltip = Regex.Replace(tooltip, @"\[lif (.*)\]", "$1");
            }
            else
            {
                // A lifetime of zero or -1 removes the whole section.
                tooltip = Regex.Replace(tooltip, @"\[lif (.*)\]", "");
            }

            tooltip = StringTooltip.ApplyColors(tooltip);

            return tooltip;
        }
    }
}
