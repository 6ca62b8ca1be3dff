/*
 * Flow pass-through node for tidying graph wiring: a call on its unlabelled input continues the
 * same Flow out of its single output and does nothing else.
 */
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;
namespace Garrato.Nodes
{
    [Name("Reroute", order: 10)]
    [Category("Flow Controllers")]
    [Description("Use this for organization.")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExposeAsDefinition]
    public class RerouteFlow : FlowNode
    {
        FlowOutput flowOutput;
        protected override void RegisterPorts()
        {
            AddFlowInput("", "in", Invoke);
            flowOutput = AddFlowOutput("");
        }

        public override string name
        {
            get { return null; }
        }

        public void Invoke(Flow inflow)
        {
            // The incoming Flow is passed on unchanged, so downstream nodes receive the same flow.
            flowOutput.Call(inflow);
        }
    }
}
