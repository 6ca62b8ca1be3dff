/*
 * Condition task that reads an integer faction variable for the referenced character and compares
 * it with a blackboard-bound value using the selected comparison method; it reports false when no
 * faction is assigned.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using ParadoxNotion;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Character/Variable")]
    public class CheckFactionInt : RaltadexConditionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public CompareMethod checkType;
        public BBParameter<int> comparedValue;

        protected override string info
        {
            get
            {
                if (faction == null)
                {
                    return $"FACTION NOT SET";
                }
                // The label joins the "(F) " prefix, the variable ID, the operator text from
                // GetCompareString and the compared value, with no spaces added around the
                // operator here.
                return "(F) " + variableID + OperationTools.GetCompareString(checkType) + comparedValue?.ToString();
            }
        }
        protected override bool OnCheck()
        {
            // A missing faction makes the condition false.
            if (faction == null) return false;

            // Integer comparison is exact, so no threshold is passed.
            return OperationTools.Compare(faction.GetVariable<int>(character.GetCharacter(this), variableID), comparedValue.value, checkType);
        }
    }
}
