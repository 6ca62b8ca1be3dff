/*
 * Shows the text of quest journal entries as they are added. Each addition event queues the
 * content of the last entry in QuestManager's journalEntries list. ApplyData writes that string
 * into the text field when its turn comes.
 */
using Garrato.Questing;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class JournalInfoUI : QueuedUI<string>, IInitializeUI
    {
        [SerializeField] TMP_Text contentText;
        void IInitializeUI.Initialize()
        {
            WorldSingleton<QuestManager>.Instance.OnQuestJournalAddition += OnQuestJournalAddition;
        }
        void IInitializeUI.Uninitialize()
        {
            if (WorldSingleton<QuestManager>.IsQuittingOrReloading)
                return;
            WorldSingleton<QuestManager>.Instance.OnQuestJournalAddition -= OnQuestJournalAddition;
        }
        void OnQuestJournalAddition()
        {
            QueueData(WorldSingleton<QuestManager>.Instance.journalEntries[WorldSingleton<QuestManager>.Instance.journalEntries.Count - 1].content);
        }
        protected override bool ApplyData(string data)
        {
            contentText.text = data;
            return true;
        }
    }
}
