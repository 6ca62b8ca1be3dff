/*
 * Flow node that writes a boolean input into a named faction variable for a character and also
 * exposes the stored value as an output. Flow entering the input sets the variable and then
 * continues. The output reads the variable for the character each time it is pulled, and returns
 * false when no character is found.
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
    [Name("Set Faction Bool", order: 10)]
    [Category("Character")]
    [Description("Set a Faction bool variable")]
    public class SetFactionBool : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public override string name
        {
            get { return "Set Faction Bool"; }
        }
        protected override void RegisterPorts()
        {
            // The ports are declared before the flow input because its handler captures them.
            FlowOutput flowOutput = AddFlowOutput("Out");
            ValueInput<bool> input = AddValueInput<bool>("Value");
            // Reads the stored variable, not the input port.
            ValueOutput<bool> valueOutput = AddValueOutput<bool>("Value", () => Value);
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

        void DoSet(bool value)
        {
            CharacterBase character = this.character.GetCharacter(this);
            // Without a faction or a character the write is skipped, but flow still continues.
            if (faction == null || character == null)
            {
                return;
            }
            faction.SetVariable(character, variableID, value);
        }
        public bool Value
        {
            get
            {
                CharacterBase character = this.character.GetCharacter(this);
                // The stored object is cast to bool, so the variable must hold a bool whenever a
                // character is found.
                return character != null && (bool)faction.GetVariable(character, variableID);
            }
        }
    }
}
