/*
 * This flow node makes the referenced phase the current phase of its quest by passing the phase's
 * phaseID to the quest's runtime instance, then continues the flow.
 */
using Garrato.Nodes;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class SetQuestPhaseNode : RaltadexFlowNode
    {
        public QuestPhaseGraphRef phase = new QuestPhaseGraphRef();
        FlowOutput output;

        protected override void RegisterPorts()
        {
            FlowInput input = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");

            StartPortRows();
            PortRow port = new PortRow(input, output, true, false, true);
            AddPortRow(port);
        }

        void Begin(Flow f)
        {
            SetPhase();
            output.Call(f);
        }

        void SetPhase()
        {
            // A phase that does not resolve leaves the current phase untouched, and Out still
            // fires.
            QuestPhase newPhase = phase.GetPhase(this);

            if (newPhase == null)
                return;

            // The quest comes from the same reference as the phase, so the ID is set on that
            // reference's quest instance.
            phase.GetQuest().GetInstance().SetCurrentPhaseID(newPhase.phaseID);
        }
    }
}
