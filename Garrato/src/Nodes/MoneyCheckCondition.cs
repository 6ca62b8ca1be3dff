/*
 * Condition task that compares a character's money with a blackboard integer using the chosen
 * comparison. It fails when the character cannot be found.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using NodeCanvas.Tasks.Conditions;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Money Check", 0)]
    public class MoneyCheckCondition : ConditionTask
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public CompareMethod checkType;
        public BBParameter<int> comparedValue;

        protected override string info
        {
            get
            {
                // Builds the editor summary from the comparison's text and the parameter's string
                // form.
                return $"Money{OperationTools.GetCompareString(checkType)}{comparedValue}";
            }
        }

        protected override bool OnCheck()
        {
            CharacterBase character = this.character.GetCharacter(this);
            if (character == null)
            {
                return false;
            }
            // Money is the left operand: with GreaterThan and 50, a character holding 80 passes.
            return OperationTools.Compare(character.Money, comparedValue.value, checkType);
        }
    }
}
