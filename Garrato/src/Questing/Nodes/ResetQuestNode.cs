/*
 * This flow node resets the runtime instance of the referenced quest and then continues the flow.
 * When the quest or its instance resolves to null, nothing is reset, but Out still fires.
 */
using Garrato.Nodes;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Reset Quest")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    public class ResetQuestNode : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();
        FlowOutput output;

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
        }

        void Begin(Flow f)
        {
            // The null-conditional operator skips GetInstance when no quest resolves.
            QuestInstance questInstance = quest.GetQuest(this)?.GetInstance();
            if (questInstance != null)
            {
                questInstance.Reset();
            }

            output.Call(f);
        }
    }
}
