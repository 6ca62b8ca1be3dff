/*
 * A condition that compares a faction's float variable for a character against a blackboard value,
 * using the selected comparison. It fails when no faction is assigned.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using ParadoxNotion;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Character/Variable")]
    public class CheckFactionFloat : RaltadexConditionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        public Faction faction;
        public string variableID;
        public CompareMethod checkType;
        public BBParameter<float> comparedValue;

        /// <summary>
        /// This is the tolerance handed to OperationTools.Compare. The inspector limits it to
        /// between 0 and 0.1.
        /// </summary>
        [SliderField(0, 0.1f)]
        public float differenceThreshold = 0.05f;

        protected override string info
        {
            get
            {
                if (faction == null)
                {
                    return $"FACTION NOT SET";
                }
                return "(F) " + variableID + OperationTools.GetCompareString(checkType) + comparedValue?.ToString();
            }
        }
        protected override bool OnCheck()
        {
            if (faction == null) return false;

            // The stored variable is the left operand. With GreaterThan, a variable of 0.7 against
            // a comparedValue of 0.5 passes, while 0.3 fails.
            return OperationTools.Compare(
                faction.GetVariable<float>(character.GetCharacter(this), variableID),
                comparedValue.value, checkType, differenceThreshold);
        }
    }
}
