/*
 * Flow node that fires the referenced quest event, if the reference resolves, then passes the
 * incoming flow to its Out port.
 */
using Garrato.Nodes;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Trigger Quest Event")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    public class TriggerQuestEventNode : RaltadexFlowNode
    {
        public QuestEventGraphRef questEvent = new QuestEventGraphRef();

        private FlowOutput output;

        protected override void RegisterPorts()
        {
            this.AddFlowInput("In", Begin);
            output = this.AddFlowOutput("Out");
        }

        private void Begin(Flow f)
        {
            var ev = questEvent.GetEvent(this);
            // An unresolved event is skipped without error, and the flow continues in either case.
            ev?.Trigger();
            output.Call(f);
        }
    }

}
