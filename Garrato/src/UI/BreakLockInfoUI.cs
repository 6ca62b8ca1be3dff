/*
 * Shows the result of a lock-breaking attempt as a queued HUD notice. Each BreakLockTriedMessage
 * is queued as it arrives. When applied, it plays the success or fail clip on the UI mixer group
 * and fills the header and content from the matching format strings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class BreakLockTriedMessage: MessageBase
    {
        public bool succeeded;
        public string objectName;
        public int level;
    }

    public class BreakLockInfoUI : QueuedUI<BreakLockTriedMessage>, IInitializeUI
    {
        [SerializeField] TMP_Text headerText;
        [SerializeField] TMP_Text contentText;

        [SerializeField] string failHeaderText;
        [SerializeField] string successHeaderText;

        [SerializeField] string failContentText;
        [SerializeField] string successContentText;
        [SerializeField] RaltadexAudioClip failClip;
        [SerializeField] RaltadexAudioClip successClip;


        void IInitializeUI.Initialize()
        {
            Garrato.MessagingSystem.AddLegacyListener<BreakLockTriedMessage>(QueueData);
        }

        void IInitializeUI.Uninitialize()
        {
            Garrato.MessagingSystem.RemoveLegacyListener<BreakLockTriedMessage>(QueueData);
        }



        /// <summary>
        /// Removes the listener here as well as in Uninitialize, so a destroyed instance is
        /// unsubscribed even if Uninitialize never ran.
        /// </summary>
        private void OnDestroy()
        {
            Garrato.MessagingSystem.RemoveLegacyListener<BreakLockTriedMessage>(QueueData);
        }

        protected override bool ApplyData(BreakLockTriedMessage data)
        {
            SoundManager.PlayAudio(data.succeeded ? successClip : failClip, MixerGroup.ui);

            // Both the header and content formats get {0} as the object name and {1} as the level.
            headerText.text = string.Format(data.succeeded ? successHeaderText : failHeaderText, data.objectName, data.level);
            contentText.text = string.Format(data.succeeded ? successContentText : failContentText, data.objectName, data.level);

            return true;
        }
    }
}
