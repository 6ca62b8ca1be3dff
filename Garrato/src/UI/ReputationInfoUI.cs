/*
 * Shows the result of a reputation check from ShowReputationCheckMessage. It plays a sound chosen
 * by the outcome and fills a header with the size of the change. The content shows either a
 * character name or a faction title, depending on isCharacter, which defaults to true.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class ShowReputationCheckMessage : MessageBase
    {
        public string characterName;
        public Faction faction;
        public bool succeeded;
        public float delta;
        public bool isCharacter = true;
    }

    public class ReputationInfoUI : QueuedUI<ShowReputationCheckMessage>, IInitializeUI
    {
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private string failHeader;
        [SerializeField] private string successHeader;
        [SerializeField] private RaltadexAudioClip failClip;
        [SerializeField] private RaltadexAudioClip successClip;

        void IInitializeUI.Initialize()
        {
            // Removing first means a second Initialize call does not leave QueueData registered
            // twice.
            MessagingSystem.RemoveLegacyListener<ShowReputationCheckMessage>(QueueData);
            MessagingSystem.AddLegacyListener<ShowReputationCheckMessage>(QueueData);
        }
        void IInitializeUI.Uninitialize()
        {
            MessagingSystem.RemoveLegacyListener<ShowReputationCheckMessage>(QueueData);
        }
        protected override bool ApplyData(ShowReputationCheckMessage data)
        {
            SoundManager.PlayAudio(data.succeeded ? successClip : failClip, MixerGroup.ui);
            // Scales the delta by 100, rounds it and drops the sign for the header's {0}. For
            // example, a delta of -0.07 gives 7.
            int deltaInt = Mathf.Abs(Mathf.RoundToInt(data.delta * 100.0f));
            headerText.text = string.Format(data.succeeded ? successHeader : failHeader, deltaInt);

            if (data.isCharacter)
            {
                contentText.text = data.characterName;
            }
            else
            {
                contentText.text = data.faction.title;
            }
            return true;
        }
    }
}
