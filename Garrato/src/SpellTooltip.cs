/*
 * Builds a spell's tooltip text by filling a template with values taken from the spell's effects.
 * Each entry in variables points to one effect, either in a subspell (componentIndex, then
 * subspellEffectIndex) or in the spell's own effect list. StringTooltip.GetValueFromField
 * substitutes it using the entry's position. Colors are applied once, after all substitutions.
 */
using FlowCanvas;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato
{
    [Serializable]
    public class SpellTooltip
    {
        [SerializeField]
        [UnityEngine.TextArea]
        private string tooltip;


        [Serializable]
        public class TooltipSpellVar : StringTooltip.TooltipVar
        {
            public bool isSubspell;
            public bool isTargetSelf;
            public int subspellEffectIndex;
        }

        public List<TooltipSpellVar> variables;

        /// <summary>
        /// The level is passed through to every substitution.
        /// </summary>
        public string GetTooltip(float level, SpellData spellData)
        {
            string message = tooltip;

            // A null list returns the raw template, and ApplyColors is never reached.
            if (variables == null) { return message; }

            for (int i = 0; i < variables.Count; i++)
            {
                var variable = variables[i];
                SpellEffect effect = null;
                if (variable.isSubspell)
                {
                    // Example: componentIndex 1 needs at least two subspells, and
                    // subspellEffectIndex 0 needs that subspell to have an effect. Otherwise the
                    // error is logged and this variable is skipped.
                    if (spellData.subSpells.Count <= variable.componentIndex)
                    {
                        Debug.LogError($"Cannot find subspell index {variable.componentIndex} in spell {spellData.name}");
                        continue;                      

                    }
                    if (spellData.subSpells[variable.componentIndex].effects.Count <= variable.subspellEffectIndex)
                    {
                        Debug.LogError($"Cannot find subspell effect index {variable.subspellEffectIndex} in spell {spellData.name}");
                        continue;                      

                    }
                    effect = spellData.subSpells[variable.componentIndex].effects[variable.subspellEffectIndex];
                }
                else
                {
                    // The spell's own effects are used unless an effect reference is set.
                    List<SpellEffect> spellInstanceComp = spellData.Spells;
                    if (spellData.spellEffectReference!=null)
                    {
                        spellInstanceComp = spellData.spellEffectReference.Spells; //This case only applies to fake instance, which wont really cast the Spells via instance so leave it.
                    }
                    // An index past the end logs an error and skips this variable.
                    if (spellInstanceComp.Count <= variable.componentIndex)
                    {
                        Debug.LogError($"Cannot find spell index {variable.componentIndex} in spell {spellData.name}");
                        continue;                      

                    }
                    effect = spellInstanceComp[variable.componentIndex];
                }
                // Each call gets the message as changed so far, so substitutions build on one
                // another in list order. The position i tells the helper which variable this is.
                message = StringTooltip.GetValueFromField(i, message, effect, variable, variable.isTargetSelf, level, level);


            }

            // Runs once on the finished text.
            message = StringTooltip.ApplyColors(message);

            return message;
        }
    }
}
