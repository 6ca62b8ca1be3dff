/*
 * A flow node that opens a single-button dialog from the Title and Message inputs and fires OnOkay
 * when the button is pressed. Its ports are added in RegisterAdditionalPorts, on top of those from
 * SimpleRaltadexFlowNode.
 */
using FlowCanvas;
using Garrato.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Garrato")]
    [Name("Show Message")]
    public class ShowMessageNode : SimpleRaltadexFlowNode
    {
        public bool showAboveFader;
        public string okText = "Ok";

        ValueInput<string> titleInput;
        ValueInput<string> messageInput;

        FlowOutput onOkay;

        protected override void RegisterAdditionalPorts()
        {
            titleInput = AddValueInput<string>("Title");
            messageInput = AddValueInput<string>("Message");
            onOkay = AddFlowOutput("OnOkay");
        }

        protected override void Execute()
        {
            DialogMessageUI.OpenDialogMessage(
                titleInput.value,
                messageInput.value,
                () =>
                {
                    // The callback starts a new Flow instead of reusing the one that entered, so
                    // OnOkay begins a fresh flow.
                    onOkay.Call(new Flow()); 
                },
                okText,showAboveFader);
        }
    }
}
