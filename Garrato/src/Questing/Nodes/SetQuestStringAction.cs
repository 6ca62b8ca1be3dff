/*
 * Action task that writes a blackboard string into a named variable on a quest's live instance,
 * replacing the value stored there, and ends at once.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Name("Set Quest String")]
    [Category("Quest/Variable")]
    [Description("Set a quest string variable")]
    public class SetQuestStringAction : RaltadexActionTask
    {
        public QuestGraphRef quest = new QuestGraphRef();
        public string variableID;
        public BBParameter<string> value;

        protected override string info
        {
            get
            {
                if (quest.GetQuest(this) == null)
                {
                    return "QUEST NOT SET";
                }

                return string.Format("Set (Q) {0} = {1}", variableID, value);
            }
        }

        protected override void OnExecute()
        {
            var q = quest.GetQuest(this);
            // A missing quest ends the action and writes nothing.
            if (q == null)
            {
                EndAction();
                return;
            }

            // Stores the parameter's value at the moment the action runs.
            q.GetInstance().SetVariable(variableID, value.value);

            EndAction(true);
        }

    }

}
