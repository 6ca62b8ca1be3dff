/*
 * Flow node that updates a named integer faction variable for a character. It either overwrites
 * the variable with the input or combines the stored value with the input through the chosen
 * operation. Flow entering the input runs the update and continues. The output reports the stored
 * value for the character, or 0 when no character is found. The input and output ports are
 * declared before the flow input because its handler captures them.
 */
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
            // Reads the stored variable, not the input port.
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
            // Without a faction or a character the write is skipped, but flow still continues.
            if (faction == null || character == null)
            {
                return;
            }
            // The stored value is the left operand: Subtract with a stored 8 and input 3 stores 5.
            if (operation != OperationMethod.Set)
            {
                int currentValue = faction.GetVariable<int>(character, variableID);
                // Add with input 5 stores the earlier stored value plus 5.
                faction.SetVariable(character, variableID, OperationTools.Operate(currentValue, value, operation));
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
                if (character != null)
                {
                    return faction.GetVariable<int>(character, variableID);
                }
                // A missing character reads as 0, the same as a stored value of 0.
                return 0;
            }
        }
    }
}
