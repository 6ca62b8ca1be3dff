/*
 * Condition task that passes when a referenced quest objective is in the chosen state. The
 * reference resolves the quest, the phase and the objective. The objective's position in its
 * phase's list is the index used to look up its state on the quest instance.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using System;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    public class CheckQuestObjective : RaltadexConditionTask
    {
        public QuestObjectiveGraphRef objectiveReference = new QuestObjectiveGraphRef();

        public QuestState state;

        protected override string info
        {
            get
            {
                var quest = objectiveReference.GetQuest();
                var phase = objectiveReference.GetPhase(this);
                var objective = objectiveReference.GetObjective(this);

                // If any of the three parts is unresolved, the label shows a placeholder instead
                // of reading a null.
                if (quest == null || phase == null || objective == null)
                {
                    return "Set Objective ???";
                }

                return "Objective " + phase.phaseName + "-" + objective.objectiveName + " == " + state.ToString();
            }
        }

        protected override bool OnCheck()
        {
            var quest = objectiveReference.GetQuest();
            var instance = quest?.GetInstance();
            var phase = objectiveReference.GetPhase(this);
            var objective = objectiveReference.GetObjective(this);


            // An unresolved reference fails the check instead of throwing.
            if (quest == null || phase == null || objective == null)
                return false;

            // IndexOf gives the objective's slot in its phase: the third objective in the list is
            // looked up as index 2.
            return instance.GetObjectiveState(phase, phase.questObjectives.IndexOf(objective)) == state;
        }

    }

}
