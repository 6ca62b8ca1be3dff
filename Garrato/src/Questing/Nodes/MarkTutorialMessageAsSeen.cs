/*
 * Flow node that marks the tutorial message with the given id as seen. It then sends the same
 * incoming flow on through its Out port.
 */
using Garrato.UI;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

using Garrato.Nodes;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Mark Tutorial Message As Seen")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    public class MarkTutorialMessageAsSeen : RaltadexFlowNode
    {
        public string id;
        private FlowOutput output;

        protected override void RegisterPorts()
        {
            this.AddFlowInput("In", Begin);
            // Stored so that Begin can pass the incoming flow on once the message is marked.
            output = this.AddFlowOutput("Out");
        }

        private void Begin(Flow f)
        {
            TutorialInfoUI.MarkTutorialAsSeen(id);
            output.Call(f);
        }

    }
}
