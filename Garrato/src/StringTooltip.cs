/*
 * Builds status-effect tooltip text. ApplyColors turns short bracket codes into rich-text color
 * tags, using colors from GarratoMasterData. GetValueFromField fills one numbered placeholder per
 * call. A TooltipVar describes where one value comes from, either reflection on a target object or
 * an inline "x,y" leveled pair, and how a number is shaped before it is written. Numbers go
 * through a fixed order of one-minus, multiplier, rounding, absolute value and an optional percent
 * sign. References to status effects expand into those effects' own tooltips through
 * StatusEffectData.GetTooltip.
 */
using Garrato.Reflection;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class StringTooltip
    {
        [Serializable]
        public class TooltipVar
        {
            public int componentIndex;
            public string variableName;
            public bool isInt;
            public bool isPercentage;
            public bool absoluteValue;
            public bool oneMinus;

            [Tooltip("'Variable Name' has to be in the format 'x,y', which translates to x + y * LVL")]
            public bool isLeveledValue;

            public float multiplier = 1;
            /// <summary>
            /// rountToTenths only matters when isInt is false and the source is a float or
            /// LeveledFloat. Int sources are never rounded to tenths.
            /// </summary>
            public bool rountToTenths = true;
        }

        /// <summary>
        /// Turns [l , [t , [n  and [p  into color tags, and every ] into a closing tag.
        /// </summary>
        public static string ApplyColors(string text)
        {
            // Null text yields an empty string, so callers can pass an unset tooltip.
            if (text == null)
            {
                return "";
            }

            // A code is replaced only when a space follows it, so "[l" with no space after it is
            // left as it is.
            text = ApplyColor(text, "l", GarratoMasterData.Instance.tooltipDurationColor);
            text = ApplyColor(text, "t", GarratoMasterData.Instance.tooltipTargetColor);
            text = ApplyColor(text, "n", GarratoMasterData.Instance.negativeColor);
            text = ApplyColor(text, "p", GarratoMasterData.Instance.positiveColor);


            // Closing brackets are replaced after all opening codes, so every ']' in the text
            // becomes </color>, whether or not it closes a code.
            text = text.Replace("]", "</color>");

            return text;
        }
        private static string ApplyColor(string text, string code, Color color)
        {
            // ToHtmlStringRGB drops alpha. For example, pure red gives "#FF0000".
            string colorCode = "#" + ColorUtility.ToHtmlStringRGB(color);
            text = text.Replace("[" + code + " ", "<color=" + colorCode + ">");

            return text;
        }
        /// <summary>
        /// Replaces {index} in the text with the named value, read as a field, then a property,
        /// then a method called with dynamicVariables.
        /// </summary>
        public static string GetValueFromField(int index, string tooltipValue, object target, TooltipVar variable, bool isTargetSelf, float level, params object[] dynamicVariables)
        {
            object value = null;
            string stringValue = "";

            if (variable.isLeveledValue)
            {
                // Leveled values use the text "x,y" as x + y * level; example "2,0.5" at level 4
                // gives 4. float.Parse uses the invariant culture.
                string[] split = variable.variableName.Split(new char[] { ',' });
                value = float.Parse(split[0], CultureInfo.InvariantCulture) + float.Parse(split[1], CultureInfo.InvariantCulture) * level;
            }
            else
            {
                // A member that exists but holds null also falls through to the next lookup, so a
                // null field can end in a method call.
                value = ReflectionCache.TryGetFieldValue(variable.variableName, target);
                if (value == null)
                {
                    value = ReflectionCache.TryGetPropertyValue(variable.variableName, target);
                }
                if (value == null)
                {
                    value = ReflectionCache.InvokeMethod(variable.variableName, target, dynamicVariables);
                }
            }


            // The wrapped value is unwrapped first, so the type checks below see the inner value.
            if (value is GeneralCharacterModEffect.CharacterModFloat modFloat) {
                value = modFloat.value;
            }

            if (value is GeneralCharacterModEffect.CharacterModInt modInt) {
                value = modInt.value;
            }

            // Example of the order: a value of 0.25 with oneMinus, multiplier 100 and isPercentage
            // becomes 1 - 0.25 = 0.75, then 75, then "75%".
            if (value is LeveledInt || value is LeveledFloat || value is int || value is float)
            {
                float finalFloatValue = 0;
                if (value is LeveledInt)
                {
                    finalFloatValue = (value as LeveledInt).GetValue(level);
                }
                else if (value is LeveledFloat)
                {
                    finalFloatValue = (value as LeveledFloat).GetValue(level);
                }
                else if (value is int intValue)
                {
                    finalFloatValue = intValue;
                }
                else if (value is float floatValue)
                {
                    finalFloatValue = floatValue;
                }
                //all types allow every function since they can be cast to a number (saving lots of lines)

                if (variable.oneMinus)
                {
                    finalFloatValue = 1 - finalFloatValue;
                }

                finalFloatValue *= variable.multiplier;

                if (variable.isInt)
                {
                    // Mathf.RoundToInt sends halves to the even number, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    finalFloatValue = Mathf.RoundToInt(finalFloatValue);
                }
                else if (variable.rountToTenths)
                {
                    // Tenths rounding applies only to float sources; example 12.345 becomes 12.3.
                    if (value is LeveledFloat || value is float)
                    {
                        finalFloatValue = Mathf.RoundToInt(finalFloatValue * 10) / 10f;
                    }
                }

                // The absolute value is taken last, so a negative multiplier or a one-minus result
                // above 1 still shows as positive.
                if (variable.absoluteValue)
                {
                    finalFloatValue = Mathf.Abs(finalFloatValue);
                }

                // ToString uses the current culture, unlike the invariant parsing of leveled pairs
                // above.
                stringValue = finalFloatValue.ToString() + (variable.isPercentage ? "%" : "");
            }
            else if (value is LeveledStatusEffect || value is IEnumerable<LeveledStatusEffect> || value is LeveledLeveledStatusEffect || value is IEnumerable<LeveledLeveledStatusEffect>)
            {
                // An empty list leaves description null. string.Replace then removes the
                // placeholder entirely.
                string description = null;


                if (value is LeveledStatusEffect leveledStatusEffect)
                {
                    description = leveledStatusEffect.StatusEffect.GetTooltip(leveledStatusEffect.Level, leveledStatusEffect.Lifetime, isTargetSelf);
                }
                else if (value is IEnumerable<LeveledStatusEffect> leveledStatusEffects)
                {
                    // Only the last item's tooltip is kept in the output.
                    foreach (var child in leveledStatusEffects)
                    {
                        description = child.StatusEffect.GetTooltip(child.Level, child.Lifetime, isTargetSelf);
                    }
                }

                // This check is separate from the LeveledStatusEffect chain above. A value
                // matching both chains would keep this branch's description.
                if (value is LeveledLeveledStatusEffect leveledLeveledStatusEffect)
                {
                    // The level is truncated to an int to pick the entry.
                    var traitToDisplay = leveledLeveledStatusEffect.GetLeveledStatusEffect((int)level);
                    description = traitToDisplay.StatusEffect.GetTooltip(traitToDisplay.Level, traitToDisplay.Lifetime, isTargetSelf);
                }
                else if (value is IEnumerable<LeveledLeveledStatusEffect> leveledLeveledStatusEffects)
                {
                    foreach (var child in leveledLeveledStatusEffects)
                    {
                        var traitToDisplay = child.GetLeveledStatusEffect((int)level);
                        description = traitToDisplay.StatusEffect.GetTooltip(traitToDisplay.Level, traitToDisplay.Lifetime, isTargetSelf);
                    }
                }
                stringValue = description;
            }


            // Values of any other type replace the placeholder with an empty string.
            tooltipValue = tooltipValue.Replace("{" + index.ToString() + "}", stringValue);

            // Only {index} is replaced. Any other placeholders remain in the text for later calls.
            return tooltipValue;
        }
    }
}
