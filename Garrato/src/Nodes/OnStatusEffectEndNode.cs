/*
 * The public Trigger method starts a new flow on the Out port to mark the end of a status effect.
 * RegisterPorts must have run first, or outNode is still null.
 */
using Garrato.Dialog;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Name("On Status Effect End")]
    [Category("Status Effect")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnStatusEffectEndNode : RaltadexFlowNode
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
