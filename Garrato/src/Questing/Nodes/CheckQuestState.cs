/*
 * Condition node that passes when the referenced quest's current state equals the chosen stage;
 * its info text shows the same comparison.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    public class CheckQuestState : RaltadexConditionTask
    {
        public QuestGraphRef quest = new QuestGraphRef();
        public QuestState stage;

        protected override string info
        {
            get
            {
                // With no quest set, the label says so instead of showing the comparison, so a
                // stage is only displayed once a quest is chosen.
                if (quest.GetQuest(this) == null)
                {
                    return "QUEST NOT SET";
                }

                return "Quest State == " + stage.ToString();
            }
        }

        protected override bool OnCheck()
        {
            // An unset quest fails the check.
            var questData = quest.GetQuest(this);
            if (questData == null)
            {
                return false;
            }

            return questData.GetInstance().GetQuestState() == stage;

        }

    }

}
