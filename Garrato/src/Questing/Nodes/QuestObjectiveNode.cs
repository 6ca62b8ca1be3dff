/*
 * This event node fires On Start, On Succeed or On Fail when the referenced objective changes to
 * that state, and it exposes the objective's current state as a value. It subscribes to the quest
 * instance's OnObjectiveStateChange when the graph starts and unsubscribes when it stops, so
 * events arrive only while the graph runs. Each event starts a new flow rather than continuing an
 * existing one.
 */
using Garrato.Nodes;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("On Quest Objective State Change")]
    [ColorAttribute("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class QuestObjectiveNode : RaltadexFlowNode
    {
        public QuestObjectiveGraphRef objectiveReference = new QuestObjectiveGraphRef();
        FlowOutput startFlow;
        FlowOutput succeedFlow;
        FlowOutput failFlow;

        protected override void RegisterPorts()
        {
            startFlow = AddFlowOutput("On Start");
            succeedFlow = AddFlowOutput("On Succeed");
            failFlow = AddFlowOutput("On Fail");

            AddValueOutput("State", GetState);
        }

        /// <summary>
        /// The node subscribes only if the quest resolves; with no quest, none of the three outputs
        /// ever fires.
        /// </summary>
        public override void OnGraphStarted()
        {
            QuestData quest = objectiveReference.GetQuest();

            if (quest != null)
                quest.GetInstance().OnObjectiveStateChange += OnObjectiveStateChange;
        }

        public override void OnGraphStoped()
        {
            QuestData quest = objectiveReference.GetQuest();

            if (quest != null)
                quest.GetInstance().OnObjectiveStateChange -= OnObjectiveStateChange;
        }

        /// <summary>
        /// This handler receives changes for every objective of the quest, and events for other
        /// objectives are ignored by reference comparison. Any state other than started, succeeded
        /// or failed fires no output.
        /// </summary>
        void OnObjectiveStateChange(QuestObjective questObjective, QuestState state)
        {
            QuestObjective objective = objectiveReference.GetObjective(this);

            if (objective == null)
                return;

            if (objective != questObjective)
                return;

            if (state == QuestState.started)
            {
                startFlow.Call(new Flow());
            }
            if (state == QuestState.succeeded)
            {
                succeedFlow.Call(new Flow());
            }
            if (state == QuestState.failed)
            {
                failFlow.Call(new Flow());
            }
        }

        /// <summary>
        /// GetState returns unstarted when the quest reference is empty; otherwise it reads the
        /// state through QuestManager using the objective's index within its phase.
        /// </summary>
        QuestState GetState()
        {
            QuestData quest = objectiveReference.GetQuest();

            if (quest == null)
                return QuestState.unstarted;

            QuestInstance instance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(quest);
            QuestPhase phase = objectiveReference.GetPhase(this);
            QuestObjective objective = objectiveReference.GetObjective(this);

            return instance.GetObjectiveState(phase, phase.questObjectives.IndexOf(objective));
        }
    }
}
