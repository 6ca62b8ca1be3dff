/*
 * Flow node that sends a legacy focus message with the clear flag set, so the current dialog focus
 * is dropped, and then passes flow on to its single output.
 */
using Garrato.Nodes;
using Garrato.UI;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), Name("Clear Dialog Focus"), ContextDefinedInputs(typeof(Flow)), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class ClearDialogFocusNode : DialogFlowNode
    {
        /// <summary>
        /// Copied into the message's snap field each time focus is cleared.
        /// </summary>
        public bool snapCamera;
        private FlowOutput output;

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
        }

        private void Begin(Flow f)
        {
            MessagingSystem.SendLegacyMessage(new DialogFocuser.SetDialogFocusMessage
            {
                clear = true,
                snap = snapCamera,
            });

            output.Call(f);
        }
    }
}
