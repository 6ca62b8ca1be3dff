/*
 * Flow node form of the money check. It exposes a 'Passes' boolean output that compares the
 * character's money with a blackboard integer whenever the output is read.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using NodeCanvas.Tasks.Conditions;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using FlowCanvas.Nodes;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Money Check", 0)]
    [ContextDefinedOutputs(typeof(bool))]
    public class MoneyCheckNode : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public CompareMethod checkType;
        public BBParameter<int> comparedValue;

        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character");
            // The lambda runs on each read, so the result reflects the character's money at that
            // moment.
            AddValueOutput("Passes", () => { return PassesCheck(); });
        }

        private bool PassesCheck()
        {
            CharacterBase character = this.character.GetCharacter(this);
            if(character == null)
            {
                // A missing character reads as false.
                return false;
            }
            return OperationTools.Compare(character.Money, comparedValue.value, checkType);
        }
    }
}
