/*
 * Flow node that adds a journal entry when its input fires, then continues through its single
 * output.
 */
using Garrato.Nodes;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class AddJournalEntry : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();

        [TextAreaField(5)]
        public string entry;
        public bool showInUI = true;

        private FlowOutput output;
        protected override void RegisterPorts()
        {
            output = AddFlowOutput("Out");
            var input = AddFlowInput("In", OnEnter);

            StartPortRows();
            PortRow port = new PortRow(input, output, true, false, true);
            AddPortRow(port);
        }
        void OnEnter(FlowCanvas.Flow f)
        {
            // With a resolved quest, the entry goes through that quest's instance; otherwise it is
            // added to the quest manager as an entry with no quest, with colour codes applied to
            // the text and the current world date attached.
            var questData = quest.GetQuest(this);
            if (questData != null)
                questData.GetInstance().AddJournalEntry(entry, showInUI);
            else
            {
                string formattedEntry = GarratoMasterData.Instance.ApplyColorCodes(entry);
                var date = new WorldDate(TimeManager.Instance.currentDate);
                WorldSingleton<QuestManager>.Instance.AddJournalEntry(new JournalEntry(null, null, null, formattedEntry, date), showInUI);
            }

            // Called after either branch, so flow always continues.
            output.Call(f);
        }
    }
}
