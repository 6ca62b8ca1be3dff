/*
 * This flow node sets the referenced objective to the chosen state on the quest's runtime instance
 * from QuestManager, then continues the flow. Nothing is set when the quest, phase or objective
 * does not resolve. The phase is checked, but only the objective and state are passed to
 * SetObjectiveState.
 */
using Garrato.Nodes;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class SetQuestObjectiveStateNode : RaltadexFlowNode
    {
        public QuestObjectiveGraphRef objectiveReference = new QuestObjectiveGraphRef();
        public QuestState state;
        FlowOutput output;

        protected override void RegisterPorts()
        {
            FlowInput input = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");

            StartPortRows();
            PortRow port = new PortRow(input, output, true, false, true);
            AddPortRow(port);
        }

        /// <summary>
        /// Out fires after the attempt, whether or not a state was set.
        /// </summary>
        void Begin(Flow f)
        {
            SetState();
            output.Call(f);
        }

        void SetState()
        {
            QuestData quest = objectiveReference.GetQuest();

            if (quest == null)
                return;

            QuestInstance instance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(quest);

            QuestPhase phase = objectiveReference.GetPhase(this);
            QuestObjective objective = objectiveReference.GetObjective(this);

            if (phase == null || objective == null)
                return;

            instance.SetObjectiveState(objective, state);
        }
    }
}
