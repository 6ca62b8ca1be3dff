/*
 * Random-event entry node. The public Trigger method starts a new flow through its single unnamed
 * output, running whatever the event's graph does when the event fires.
 */
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;
using static Garrato.Dialog.BlackboardListener;
using static Garrato.Dialog.DialogConnection;
using static NodeCanvas.Framework.Node;

namespace Garrato.Nodes
{
    [Category("Random Event")]
    [Color("ff5c5c")]
    public class TriggerRandomEventNode : RaltadexFlowNode
    {
        public override string name => "➥ Trigger Random Event"; 
        private FlowOutput output;

        protected override void RegisterPorts()
        {
            output = AddFlowOutput("");
        }
        public void Trigger() 
        { 
            output.Call(new Flow());
        }
    }
}
