/*
 * A flow node that opens a dialog with OK and Cancel buttons. Out fires right after the dialog
 * opens. OnOkay or OnCancel fires later from the button callback, reusing the flow that entered.
 */
using FlowCanvas;
using Garrato.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Garrato")]
    [Name("Show Cancelable Message")]
    public class ShowCancelableMessageNode : RaltadexFlowNode
    {
        public bool showAboveFader;
        public string okText = "Ok";
        public string cancelText = "Cancel";

        ValueInput<string> titleInput;
        ValueInput<string> messageInput;

        FlowOutput onOkay;
        FlowOutput onCancel;
        FlowOutput onContinue;

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            onContinue = AddFlowOutput("Out");

            onOkay = AddFlowOutput("OnOkay");
            onCancel = AddFlowOutput("OnCancel");
            titleInput = AddValueInput<string>("Title");
            messageInput = AddValueInput<string>("Message");
        }

        private void Begin(Flow f)
        {
            // Title and message are read once, when the dialog opens. The button labels and
            // showAboveFader come from the inspector fields.
            DialogMessageUI.OpenCancelableDialogMessage(
                titleInput.value,
                messageInput.value,
                () =>
                {
                    onOkay.Call(f);
                },
                () =>
                {
                    onCancel.Call(f);
                }, okText, cancelText,showAboveFader);

            // Out is called without waiting for a button, so nodes on Out run while the dialog is
            // still open.
            onContinue.Call(f);
        }
    }
}
