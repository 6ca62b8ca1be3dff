/*
 * This flow node sets the overall state of the referenced quest through the world QuestManager,
 * passing journalEntry along with it, then continues the flow. A quest that does not resolve is
 * skipped.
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
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class SetQuestStateNode : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();
        public QuestState state;

        /// <summary>
        /// journalEntry is passed unchanged to SetQuestState alongside the state on every run.
        /// </summary>
        [HideInInspector]
        public string journalEntry;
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
            SetState();
            output.Call(f);
        }

        void SetState()
        {
            QuestData questData = quest.GetQuest(this);
            if (questData == null)
                return;

            WorldSingleton<QuestManager>.Instance.GetQuestInstance(questData).SetQuestState(state, journalEntry);
        }
    }
}
