/*
 * Action task that sets a named boolean variable on a quest's live instance to true or false, or
 * toggles it. The action ends in the same execution, including when no quest is set.
 */
using Garrato.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Name("Set Quest Boolean")]
    [Category("Quest/Variable")]
    [Description("Set a Quest boolean variable")]
    public class SetQuestBooleanAction : RaltadexActionTask
    {
        public QuestGraphRef quest = new QuestGraphRef();
        public string variableID;
        /// <summary>
        /// Defaults to True, so a newly added task sets the variable to true.
        /// </summary>
        public BoolSetModes setTo = BoolSetModes.True;

        public enum BoolSetModes
        {
            False,
            True,
            Toggle
        }

        protected override string info
        {
            get
            {
                if (quest.GetQuest(this) == null)
                {
                    return "QUEST NOT SET";
                }

                if (setTo == BoolSetModes.Toggle)
                {
                    return "Toggle (Q) " + variableID;
                }

                return (("Set (Q) " + variableID) + " to ") + setTo.ToString();
            }
        }

        protected override void OnExecute()
        {
            var q = quest.GetQuest(this);
            if (q == null)
            {
                EndAction();
                return;
            }

            QuestInstance instance = q.GetInstance();

            if (setTo == BoolSetModes.Toggle)
            {
                // Toggle reads the current value first and writes its opposite, so true becomes
                // false.
                instance.SetVariable(variableID, !instance.GetVariable<bool>(variableID));
            }
            else
            {
                // Every mode other than Toggle reaches this line, and only True writes true.
                instance.SetVariable(variableID, setTo == BoolSetModes.True);
            }

            EndAction();
        }

    }

}
