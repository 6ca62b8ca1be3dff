/*
 * A flow node that adds a character to a faction or removes it, to match a bool input, and then
 * continues. Begin runs SetFaction and then calls Out, whether or not anything changed.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Sirenix.OdinInspector;

namespace Garrato.Nodes
{
    [Category("Character")]
    [FlowCanvas.FlowNode.ContextDefinedInputs(typeof(Flow))]
    [FlowCanvas.FlowNode.ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class SetInFactionNode : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        public Faction faction;

        private FlowOutput output;
        private ValueInput<bool> stateInput;
        protected override void RegisterPorts()
        {
            var inPort = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
            stateInput = AddValueInput<bool>("Value");

            StartPortRows();

            var portRow = new PortRow(inPort, output, true, false, true);
            AddPortRow(portRow);

            AddPortRow(stateInput);
        }

        private void Begin(Flow f)
        {
            SetFaction();
            output.Call(f);
        }
        private void SetFaction()
        {
            if (faction == null) return;

            var character = this.character.GetCharacter(this);
            if (character == null) return;

            // Membership is read from the current faction list, so only a real change leads to an
            // add or remove call.
            bool state = character.Relationships.Factions.Contains(faction);

            // A member with Value true, or a non-member with Value false, returns here. A member
            // with Value false is removed, and a non-member with Value true is added.
            if (state == stateInput.value) return;

            if (state)
            {
                character.Relationships.RemoveFromFaction(faction);
            }
            else
            {
                character.Relationships.AddToFaction(faction);
            }
        }
    }
}
