/*
 * Flow node that sends a legacy tutorial message built from its title, content and optional image,
 * then continues the flow at once without waiting.
 */
using Garrato.Nodes;
using Garrato.UI;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Tutorial Message")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    public class TutorialNode : RaltadexFlowNode
    {
        public string title;
        public string content;
        public Sprite customImage;
        private FlowOutput output;

        protected override void RegisterPorts()
        {
            this.AddFlowInput("In", Begin);
            output = this.AddFlowOutput("Out");
        }

        private void Begin(Flow f)
        {
            // The title is also used as the message id, so two nodes with the same title send the
            // same id.
            MessagingSystem.SendLegacyMessage(new TutorialMessage()
            {
                id = title,
                title = title,
                content = content,
                customImage = customImage
            });
            // Runs straight after sending; nothing waits for the message to be shown or closed.
            output.Call(f);
        }

    }
}
