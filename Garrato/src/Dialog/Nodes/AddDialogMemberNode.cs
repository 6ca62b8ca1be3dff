/*
 * Flow node that, when entered, resolves a character reference and sends a legacy message asking
 * the dialog focuser to add that character as a dialog member without moving focus to it. If the
 * character does not resolve, no message is sent, but flow still passes to Out.
 */
using Garrato.Nodes;
using Garrato.UI;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), Name("Add Dialog Member"), Description("Makes the NPC act like a dialog actor without focusing"), ContextDefinedInputs(typeof(Flow)), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class AddDialogMemberNode : DialogFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        private FlowOutput output;

        public override string SimpleLabel => character.GetName(this);

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
        }

        private void Begin(Flow f)
        {
            CharacterBase target = character.GetCharacter(this);
            if (target != null)
            {
                MessagingSystem.SendLegacyMessage(new DialogFocuser.AddDialogMemberMessage
                {
                    target = new DialogFocuser.DialogFocusTarget(target),
                });
            }

            // Flow continues here whether or not the message was sent, so a missing character
            // never stops the graph.
            output.Call(f);
        }
    }
}
