/*
 * Condition task that passes when the referenced quest's current phase ID equals the chosen
 * phase's ID. It can also require the quest to be in a given state.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Name("Check Quest Phase")]
    [Category("Quest")]
    public class CheckQuestPhase : RaltadexConditionTask
    {
        public QuestPhaseGraphRef phase = new QuestPhaseGraphRef();
        public bool checkQuestState;
        public QuestState questState = QuestState.started;

        protected override string info
        {
            get
            {
                // The quest is checked before the phase, so the label names the part that is
                // missing.
                if (phase.GetQuest() == null)
                {
                    return "QUEST NOT SET";
                }

                var tPhase = phase.GetPhase(this);
                if (tPhase == null)
                {
                    return "PHASE NOT SET";
                }

                return "Quest Phase == " + (tPhase?.phaseName ?? "NULL");

            }
        }

        protected override bool OnCheck()
        {
            var tPhase = phase.GetPhase(this);

            if (tPhase is null)
                return false;

            var instance = phase.GetQuest().GetInstance();
            bool currentPhase = instance.GetCurrentPhaseID() == tPhase.phaseID;

            // With checkQuestState off this is true and only the phase decides. With it on, the
            // quest can be in the right phase but in another state, such as failed instead of
            // started, and the check still fails.
            bool currentState = !checkQuestState || instance.GetQuestState() == questState;

            return currentPhase && currentState;
        }

    }

}
