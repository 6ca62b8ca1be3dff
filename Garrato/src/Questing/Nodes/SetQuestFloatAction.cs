/*
 * Action task that combines a quest's float variable with a blackboard value using the chosen
 * operation, writes the result back and ends at once.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{

    [Name("Set Quest Float")]
    [Category("Quest/Variable")]
    [Description("Set a quest float variable")]
    public class SetQuestFloatAction : RaltadexActionTask
    {
        public QuestGraphRef quest = new QuestGraphRef();
        public string variableID;
        public OperationMethod Operation;
        public BBParameter<float> value;

        protected override string info
        {
            get
            {
                if (quest.GetQuest(this) == null)
                {
                    return "QUEST NOT SET";
                }

                return string.Format("Set (Q) {0}{1}{2}", variableID, OperationTools.GetOperationString(Operation), value);
            }
        }

        protected override void OnExecute()
        {
            var q = quest.GetQuest(this);
            if (q == null)
            {
                // A missing quest ends the action without touching any variable.
                EndAction();
                return;
            }

            QuestInstance instance = q.GetInstance();

            // The value is read, combined, then written: a stored 3 with value 2 becomes 5 under
            // addition.
            instance.SetVariable(variableID, OperationTools.Operate(instance.GetVariable<float>(variableID), value.value, Operation));

            EndAction(true);
        }

    }

}
