/*
 * Announces quest starts, successes and failures. Each of the three QuestManager events builds a
 * QuestInfoData and queues it. The QuestInfoData holds the quest name in upper case, the matching
 * header string and the matching clip. ApplyData later plays the clip, puts the state header into
 * titleText and puts the quest name into contentText.
 */
using Garrato.Questing;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class QuestInfoUI : QueuedUI<QuestInfoUI.QuestInfoData>, IInitializeUI
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text contentText;
        [SerializeField] RaltadexAudioClip onStartQuestClip;
        [SerializeField] RaltadexAudioClip onFailQuestClip;
        [SerializeField] RaltadexAudioClip onSucceedQuestClip;
        [SerializeField] string successHeaderString;
        [SerializeField] string failedHeaderString;
        [SerializeField] string startedHeaderString;
        void IInitializeUI.Initialize()
        {
            WorldSingleton<QuestManager>.Instance.OnQuestSuccess += OnQuestSuccess;
            WorldSingleton<QuestManager>.Instance.OnQuestFail += OnQuestFail;
            WorldSingleton<QuestManager>.Instance.OnQuestStart += OnQuestStart;
        }
        void IInitializeUI.Uninitialize()
        {
            // While quitting or reloading, Uninitialize returns without touching the QuestManager
            // instance and leaves the handlers attached.
            if (WorldSingleton<QuestManager>.IsQuittingOrReloading)
                return;
            WorldSingleton<QuestManager>.Instance.OnQuestSuccess -= OnQuestSuccess;
            WorldSingleton<QuestManager>.Instance.OnQuestFail -= OnQuestFail;
            WorldSingleton<QuestManager>.Instance.OnQuestStart -= OnQuestStart;
        }
        void OnQuestSuccess(QuestInstance instance)
        {
            // The clip travels inside the queued data, so it plays when ApplyData runs for this
            // entry, not inside the event handler.
            QueueData(new QuestInfoData() { questName = instance.questData.questName.ToUpper(), stateText = successHeaderString, playSound = onSucceedQuestClip });
        }
        void OnQuestFail(QuestInstance instance)
        {
            QueueData(new QuestInfoData() { questName = instance.questData.questName.ToUpper(), stateText = failedHeaderString, playSound = onFailQuestClip });
        }
        void OnQuestStart(QuestInstance instance)
        {
            QueueData(new QuestInfoData() { questName = instance.questData.questName.ToUpper(), stateText = startedHeaderString, playSound = onStartQuestClip });
        }
        protected override bool ApplyData(QuestInfoData data)
        {
            SoundManager.PlayAudio(data.playSound, MixerGroup.ui);
            titleText.text = data.stateText;
            contentText.text = data.questName;
            return true;
        }

        /// <summary>
        /// One queued announcement; each handler fills all three fields.
        /// </summary>
        public class QuestInfoData
        {
            public string questName;
            public string stateText;
            public RaltadexAudioClip playSound;
        }
    }
}
