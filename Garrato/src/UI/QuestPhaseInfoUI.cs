/*
 * Shows the current phase text of quests as phases change, merging updates for the same quest.
 * Each phase-change event becomes a QuestPhaseData. TryQueueData then does one of three things:
 * updates what is on screen, updates a matching queued entry, or queues a new one. ApplyData
 * records the shown entry in currentInfo.
 */
using Garrato.Questing;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class QuestPhaseInfoUI : QueuedUI<QuestPhaseInfoUI.QuestPhaseData>, IInitializeUI
    {
        [SerializeField] private TMP_Text phaseText;
        private QuestPhaseData currentInfo;

        void IInitializeUI.Initialize()
        {
            WorldSingleton<QuestManager>.Instance.OnQuestPhaseInfoChange += OnQuestPhaseInfoChange;
        }
        void IInitializeUI.Uninitialize()
        {
            if (WorldSingleton<QuestManager>.IsQuittingOrReloading)
                return;
            WorldSingleton<QuestManager>.Instance.OnQuestPhaseInfoChange -= OnQuestPhaseInfoChange;
        }
        void OnQuestPhaseInfoChange(QuestInstance quest, int phase)
        {
            QuestPhase questPhase = quest.questData.GetPhase(phase);
            // Falls back to the phase name when the phase has no info text.
            string questInfo = string.IsNullOrEmpty(questPhase.phaseInfo) ? questPhase.phaseName : questPhase.phaseInfo;
            TryQueueData(new QuestPhaseData() { quest = quest.questData, phaseText = questInfo });
        }
        void TryQueueData(QuestPhaseData data)
        {
            // When this quest is already on screen, the text is swapped in place and the hide
            // timer restarts. Rapid phase changes for one quest therefore extend a single display
            // instead of queueing several.
            if (animatedUI.isShowing && currentInfo.quest == data.quest)
            {
                phaseText.text = data.phaseText;
                animatedUI.ResetHideTimer();
                return;
            }

            // If the same quest is already waiting in the queue, no new entry is added; the queued
            // item takes the newer text instead.
            foreach (QuestPhaseData queued in queuedData)
            {
                if (queued.quest == data.quest)
                {
                    queued.phaseText = data.phaseText;
                    return;
                }
            }

            QueueData(data);
        }

        protected override bool ApplyData(QuestPhaseData data)
        {
            // Kept so TryQueueData can tell which quest is on screen.
            currentInfo = data;
            phaseText.text = data.phaseText;
            return true;
        }

        public class QuestPhaseData
        {
            public QuestData quest;
            public string phaseText;
        }
    }

}
