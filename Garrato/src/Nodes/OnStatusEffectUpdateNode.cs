/*
 * Entry node for a status effect update. The public Trigger method runs a new flow through Out
 * with no data attached, and the ports must be registered before it is called.
 */
using Garrato.Dialog;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Name("On Status Effect Update")]
    [Category("Status Effect")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnStatusEffectUpdateNode : RaltadexFlowNode
    {
        private FlowOutput outNode;
        public void Trigger()
        {
            outNode.Call(new Flow());
        }

        protected override void RegisterPorts()
        {
            outNode = AddFlowOutput("Out");
        }
    }
}
