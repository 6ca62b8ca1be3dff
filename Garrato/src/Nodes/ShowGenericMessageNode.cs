/*
 * A flow node built on SimpleRaltadexFlowNode that adds a Message input. In Execute it sends a
 * GenericMessage carrying that text through MessagingSystem's legacy channel.
 */
using FlowCanvas;
using Garrato.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Garrato")]
    [Name("Show Generic Message")]
    [FlowCanvas.FlowNode.ContextDefinedInputs(typeof(object))]
    [FlowCanvas.FlowNode.ContextDefinedOutputs(typeof(bool))]
    [ExecutionPriority(1)]
    public class ShowGenericMessageNode : SimpleRaltadexFlowNode
    {
        ValueInput<string> message;
        protected override void RegisterAdditionalPorts()
        {
            message = AddValueInput<string>("Message");
        }

        protected override void Execute()
        {
            // The message is read at send time, so the text is whatever the connected port holds
            // when Execute runs.
            MessagingSystem.SendLegacyMessage(new GenericMessage
            {
                content = message.value
            });
        }
    }
}
