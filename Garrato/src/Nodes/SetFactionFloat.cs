/*
 * Flow node that updates a named float faction variable for a character. It either overwrites the
 * variable with the input or combines the stored value with the input through the chosen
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
    [Name("Set Faction Float", order: 10)]
    [Category("Character")]
    [Description("Set a Faction float variable")]
    public class SetFactionFloat : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public OperationMethod operation;

        public override string name
        {
            get { return "Set Faction Float"; }
        }
        protected override void RegisterPorts()
        {
            FlowOutput flowOutput = AddFlowOutput("Out");
            ValueInput<float> input = AddValueInput<float>("Value");
            // Reads the stored variable, not the input port.
            ValueOutput<float> valueOutput = AddValueOutput<float>("Value", () => Value);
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

        void DoSet(float value)
        {
            CharacterBase character = this.character.GetCharacter(this);
            // Without a faction or a character the write is skipped, but flow still continues.
            if (faction == null || character == null)
            {
                return;
            }
            // Any operation other than Set reads the current value first; Set writes the input
            // without reading it.
            if (operation != OperationMethod.Set)
            {
                float currentValue = faction.GetVariable<float>(character, variableID);
                // The stored value is combined with the input, e.g. Multiply of 2 with input 3 stores 6.
                faction.SetVariable(character, variableID, OperationTools.Operate(currentValue, value, operation));
            }
            else
            {
                faction.SetVariable(character, variableID, value);
            }
        }
        public float Value
        {
            get
            {
                CharacterBase character = this.character.GetCharacter(this);
                if (character != null)
                {
                    return faction.GetVariable<float>(character, variableID);
                }
                // A missing character reads as 0, the same as a stored value of 0.
                return 0f;
            }
        }
    }
}
