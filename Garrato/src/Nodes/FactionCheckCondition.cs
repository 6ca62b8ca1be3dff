/*
 * Condition-task form of the faction comparison, with the same rule that a missing character or an
 * empty faction list returns false.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;
using System.Collections.Generic;
using Garrato.Dialog.Nodes;

namespace Garrato.Nodes 
{ 

    [Category("Character")]
    [Name("Faction Check")]
    public class FactionCheckCondition : ConditionTask
    {
        public CharacterGraphRef character  = new CharacterGraphRef();
        public List<Faction> factionGroups = new List<Faction>();

        public ListCompareMethodUtility.ListCompareMethod compareMethod;

        /// <summary>
        /// Inspector summary: an unset list, the name of a single faction, or a generic text for
        /// several; a list whose only entry is null also reads as multiple factions.
        /// </summary>
        protected override string info
        {
            get 
            {
                if (factionGroups == null || factionGroups.Count == 0)
                {
                    return "FACTION NOT SET";
                }
                if (factionGroups.Count == 1 && factionGroups[0] != null)
                {
                    return ListCompareMethodUtility.GetTitle(compareMethod) + " of faction " + factionGroups[0].name;
                }
                return ListCompareMethodUtility.GetTitle(compareMethod) + " of multiple factions";
            }
        }
        
        protected override bool OnCheck()
        {
            CharacterBase target = character.GetCharacter(this);
            if (target == null)
            {
                return false;
            }
            if (factionGroups == null || factionGroups.Count == 0)
            {
                return false;
            }

            List<Faction> characterFactions = target.Relationships.Factions;
            // The configured factions go first and the character's factions second, matching the
            // argument order in the flow-node version.
            return ListCompareMethodUtility.Check(factionGroups, characterFactions, compareMethod);
        }
    }
}
