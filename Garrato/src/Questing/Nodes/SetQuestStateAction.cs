/*
 * Action task that sets a quest's overall state on its live instance and ends at once. Its label
 * names the step as reset, start, complete or fail.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Name("Set Quest State")]
    [Category("Quest")]
    public class SetQuestStateAction : RaltadexActionTask
    {
        public QuestGraphRef quest = new QuestGraphRef();
        public QuestState state;

        protected override string info
        {
            get
            {
                if (quest.GetQuest(this) == null)
                {
                    return "NO QUEST SET";
                }

                switch (state)
                {
                    case QuestState.unstarted:
                        return "Reset Quest";
                    case QuestState.started:
                        return "Start Quest";
                    case QuestState.succeeded:
                        return "Complete Quest";
                    case QuestState.failed:
                        return "Fail Quest";
                    // Any other state value gets an empty label.
                    default:
                        return "";
                }


            }
        }

        protected override void OnExecute()
        {
            var q = quest.GetQuest(this);
            // Without a quest the action still ends and leaves all state unchanged.
            if (q == null)
            {
                EndAction();
                return;
            }

            q.GetInstance().SetQuestState(state);

            EndAction(true);
        }

    }

}
