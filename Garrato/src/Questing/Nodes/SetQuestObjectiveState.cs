/*
 * Action task that sets a referenced quest objective to the chosen state on the quest's live
 * instance. It ends at once, whether or not the reference resolves.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    public class SetQuestObjectiveState : RaltadexActionTask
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

                if (quest == null || phase == null || objective == null)
                {
                    return "Set Objective ???";
                }
                string name = objective.objectiveName;
                // Long objective names are shortened for the label: a 20-character name keeps its
                // first 14 characters plus "...", and names of 14 characters or fewer are shown in
                // full.
                if (name.Length > 14)
                    name = name.Substring(0, 14) + "...";
                return "Objective " + phase.phaseName + " " + name + " = " + state.ToString();
            }
        }

        protected override void OnExecute()
        {
            var quest = objectiveReference.GetQuest();
            var instance = quest?.GetInstance();
            var phase = objectiveReference.GetPhase(this);
            var objective = objectiveReference.GetObjective(this);


            // The instance is used only after this check, because it is null whenever the quest
            // is.
            if (quest == null || phase == null || objective == null)
            {
                EndAction();
                return;
            }

            instance.SetObjectiveState(objective, state, true);
            EndAction();
        }

    }

}
