/*
 * Entry node for a status effect starting. Trigger stores the target and the applier, then runs a
 * new flow through Out, and the Target and Applier outputs read the stored values.
 */
using Garrato.Dialog;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Name("On Status Effect Start")]
    [Category("Status Effect")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnStatusEffectStartNode : RaltadexFlowNode
    {
        private FlowOutput outNode;
        private ValueOutput<IEffectable> targetObjectOut;
        private ValueOutput<IEffectable> applierObjectOut;

        private IEffectable targetObject;
        private IEffectable applierObject;

        public void Trigger(IEffectable target, IEffectable applier)
        {
            // The values are stored before the call so downstream nodes read this trigger's pair.
            // They stay until the next Trigger, so a read made outside a trigger returns the
            // previous pair, or null if none has fired yet.
            targetObject = target;
            applierObject = applier;

            outNode.Call(new Flow());
        }

        protected override void RegisterPorts()
        {
            outNode = AddFlowOutput("Out");

            targetObjectOut = AddValueOutput("Target", GetTarget);
            applierObjectOut = AddValueOutput("Applier", GetApplier);
        }

        private IEffectable GetTarget()
        {
            return targetObject;
        }
        private IEffectable GetApplier()
        {
            return applierObject;
        }
    }
}
