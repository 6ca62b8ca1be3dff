/*
 * This value node reports whether an objective of a quest is in the chosen state, and inverse
 * flips the answer. The state is read from the world QuestManager's instance for the quest, using
 * the objective's index in its phase's objective list.
 */
using Garrato.Nodes;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Check Objective State")]
    [ContextDefinedOutputs(typeof(bool))]
    [ExecutionPriority(1)]
    public class CheckQuestObjectiveStateNode : RaltadexFlowNode
    {
        public QuestObjectiveGraphRef objectiveReference = new QuestObjectiveGraphRef();
        public QuestState state;
        public bool inverse;

        protected override void RegisterPorts()
        {
            ValueOutput<bool> check = AddValueOutput<bool>("Passes", "", OnCheck);
        }

        bool OnCheck()
        {
            QuestData quest = objectiveReference.GetQuest();

            if (quest == null)
                return false;

            QuestInstance instance = WorldSingleton<QuestManager>.Instance.GetQuestInstance(quest);

            QuestPhase phase = objectiveReference.GetPhase(this);
            QuestObjective objective = objectiveReference.GetObjective(this);

            // A missing quest, phase or objective yields false even when inverse is set.
            if (phase == null || objective == null)
                return false;

            // The comparison is combined with inverse as an exclusive or: a match with inverse
            // false gives true, and a match with inverse true gives false.
            return (instance.GetObjectiveState(phase, phase.questObjectives.IndexOf(objective)) == state) != inverse;
        }
    }
}
