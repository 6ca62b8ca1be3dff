/*
 * Action task that moves the referenced quest's live instance to the chosen phase by setting its
 * current phase ID, then ends in the same execution.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Name("Set Quest Phase")]
    [Category("Quest")]
    public class SetQuestPhaseAction : RaltadexActionTask
    {
        public QuestPhaseGraphRef phase = new QuestPhaseGraphRef();

        protected override string info
        {
            get
            {
                // The quest is checked first, so the label names the part that is missing.
                if (phase.GetQuest() == null)
                {
                    return "QUEST NOT SET";
                }

                var tPhase = phase.GetPhase(this);
                if (tPhase == null)
                {
                    return "PHASE NOT SET";
                }

                return "Set Quest Phase = " + (tPhase?.phaseName ?? "NULL");
            }
        }

        protected override void OnExecute()
        {
            var tPhase = phase.GetPhase(this);
            // An unresolved phase ends the action and leaves the quest unchanged.
            if (tPhase == null)
            {
                EndAction();
                return;
            }

            phase.GetQuest().GetInstance().SetCurrentPhaseID(tPhase.phaseID);
            EndAction();
        }

    }

}
