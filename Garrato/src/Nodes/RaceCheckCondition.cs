/*
 * Condition task that applies the same race-group test as RaceCheck, for places where a NodeCanvas
 * condition is expected. OnCheck resolves the character, rejects an empty setup, then defers to
 * ListCompareMethodUtility.Check, while info builds the inspector label from the configured list
 * and compare method.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;
using System.Collections.Generic;
using ParadoxNotion;
using Garrato.Dialog.Nodes;

namespace Garrato.Nodes 
{ 

    /// <summary>
    /// Condition-task form of the race-group test, matching RaceCheck.
    /// </summary>
    [Category("Character")]
    [Name("Race Check")]
    public class RaceCheckCondition : ConditionTask
    {
        public CharacterGraphRef character  = new CharacterGraphRef();
        public List<RaceGroup> raceGroups = new List<RaceGroup>();
        public ListCompareMethodUtility.ListCompareMethod compareMethod;

        protected override string info
        {
            get 
            {
                if (raceGroups == null || raceGroups.Count == 0)
                {
                    return "RACE NOT SET";
                }
                // With exactly one non-null entry the label names that race; a single null entry
                // falls through to the multiple-races label.
                if (raceGroups.Count == 1 && raceGroups[0] != null)
                {
                    // The "faction_" prefix is stripped only for this label; the comparison is
                    // unaffected.
                    return ListCompareMethodUtility.GetTitle(compareMethod) + " of race " + raceGroups[0].name.Replace("faction_", "");
                }
                return ListCompareMethodUtility.GetTitle(compareMethod) + " of multiple races";
            }
        }
        
        protected override bool OnCheck()
        {
            // A character that cannot be resolved fails the check whatever compareMethod is set.
            CharacterBase target = character.GetCharacter(this);
            if (target == null)
            {
                return false;
            }
            // An empty race list fails even for negated compare methods.
            if (raceGroups == null || raceGroups.Count == 0)
            {
                return false;
            }
            // The character's race groups are fetched again on every check, so the result follows
            // the current race data.
            List<RaceGroup> characterRaceGroups = target.characterData.Race.raceGroups.Get();
            return ListCompareMethodUtility.Check(raceGroups, characterRaceGroups, compareMethod);
        }
    }
}
