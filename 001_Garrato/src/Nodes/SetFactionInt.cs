using FlowCanvas;
using FlowCanvas.Nodes;
using Garrato.Questing;
using UnityEngine;
using ParadoxNotion.Design;
using ParadoxNotion;
using NodeCanvas.Framework;

namespace Garrato.Nodes
{
    [Name("Set Faction Int", order: 10)]
    [Category("Character")]
    [Description("Set a Faction int variable")]
    public class SetFactionInt : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public OperationMethod operation;

        public override string name
        {
            get { return "Set Faction Int"; }
        }
        protected override void RegisterPorts()
        {
            FlowOutput flowOutput = AddFlowOutput("Out");
            ValueInput<int> input = AddValueInput<int>("Value");
            ValueOutput<int> valueOutput = AddValueOutput<int>("Value", () => Value);
            FlowInput flowInput = AddFlowInput("In", (Flow f) =>
            {
                DoSet(input.value);
                flowOutput.Call(f);
            });
            StartPortRows();
            PortRow row = new PortRow(flowInput, flowOutput, true, false);
            AddPortRow(row);
            AddPortRow(input, valueOutput);
        }

        void DoSet(int value)
        {
            CharacterBase character = this.character.GetCharacter(this);
            if (faction == null || character == null)
            {
                return;
            }
            // This write happens first, so the value read back below is the input itself, not the
            // earlier stored value.
            faction.SetVariable(character, variableID, value);
            if (operation != OperationMethod.Set)
            {
                object currentValue = faction.GetVariable(character, variableID);
                // Because of the earlier write, Add with input 5 stores 5 + 5 = 10 whatever was
                // there before.
                faction.SetVariable(character, variableID, OperationTools.Operate((int)currentValue, value, operation));
            }
            else
            {
                faction.SetVariable(character, variableID, value);
            }
        }
        public int Value
        {
            get
            {
                CharacterBase character = this.character.GetCharacter(this);
                // With no character the output is 0; the faction is used without a null check.
                if (character != null)
                {
                    return faction.GetVariable<int>(character, variableID);
                }
                return 0;
            }
        }
    }
}
