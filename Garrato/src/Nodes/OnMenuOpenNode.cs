/*
 * Fires on open and close of one menu, chosen by name, using the GUI layer-change message the node
 * listens to from graph start to graph stop.
 */
using Garrato.UI;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("On Menu Open")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnMenuOpenNode : RaltadexFlowNode
    {
        /// <summary>
        /// Matched exactly against the name of the message's new menu.
        /// </summary>
        public string menuName;

        private FlowOutput onOpenFlow;
        private FlowOutput onCloseFlow;

        protected override void RegisterPorts()
        {
            onOpenFlow = AddFlowOutput("On Menu Open");
            onCloseFlow = AddFlowOutput("On Menu Close");
        }

        public override void OnGraphStarted()
        {
            MessagingSystem.AddLegacyListener<Garrato.UI.GUIManager.OnLayerChangedMessage>(OnLayerChangedMessage);
        }

        public override void OnGraphStoped()
        {
            MessagingSystem.RemoveLegacyListener<Garrato.UI.GUIManager.OnLayerChangedMessage>(OnLayerChangedMessage);
        }

        private void OnLayerChangedMessage(GUIManager.OnLayerChangedMessage message)
        {
            // The open flag picks the output; a message for another menu calls neither output.
            if (message.isOpen && message.newMenu.name == menuName)
            {
                onOpenFlow.Call(new Flow());
            }

            // Both branches test the same name with opposite flags, so at most one output fires
            // per message.
            if (!message.isOpen && message.newMenu.name == menuName)
            {
                onCloseFlow.Call(new Flow());
            }
        }
    }
}
