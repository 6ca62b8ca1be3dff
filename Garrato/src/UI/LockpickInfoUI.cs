/*
 * Shows the outcome of a lockpick attempt. LockpickTriedMessage instances reach the queue through
 * the messaging system. ApplyData plays a sound, then fills the header and content from one of
 * three pairs of format strings, each given the object name as {0} and the level as {1}.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class LockpickTriedMessage : MessageBase
    {
        public bool succeeded;
        public bool noPick;
        public string objectName;
        public int level;
    }

    public class LockpickInfoUI : QueuedUI<LockpickTriedMessage>, IInitializeUI
    {
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private string failHeaderText;
        [SerializeField] private string successHeaderText;
        [SerializeField] private string failContentText;
        [SerializeField] private string successContentText;
        [SerializeField] private string noPickHeaderText;
        [SerializeField] private string noPickContentText;

        [SerializeField] private RaltadexAudioClip failClip;
        [SerializeField] private RaltadexAudioClip successClip;

        void IInitializeUI.Initialize()
        {
            MessagingSystem.AddLegacyListener<LockpickTriedMessage>(QueueData);
        }
        void IInitializeUI.Uninitialize()
        {
            MessagingSystem.RemoveLegacyListener<LockpickTriedMessage>(QueueData);
        }
        /// <summary>
        /// Removes the listener when the object is destroyed as well, not only in Uninitialize.
        /// </summary>
        void OnDestroy()
        {
            MessagingSystem.RemoveLegacyListener<LockpickTriedMessage>(QueueData);
        }
        protected override bool ApplyData(LockpickTriedMessage data)
        {
            // The clip depends only on succeeded, so a no-pick attempt with succeeded false plays
            // the fail clip.
            SoundManager.PlayAudio(data.succeeded ? successClip : failClip, MixerGroup.ui);
            // For the text, noPick takes precedence: the no-pick strings are used whatever
            // succeeded holds.
            if (data.noPick)
            {
                    headerText.text = string.Format(noPickHeaderText, data.objectName, data.level);
                contentText.text = string.Format(noPickContentText, data.objectName, data.level);
            }
            else 
            { 
                headerText.text = string.Format(data.succeeded ? successHeaderText : failHeaderText, data.objectName, data.level);
                contentText.text = string.Format(data.succeeded ? successContentText : failContentText, data.objectName, data.level);
            }
            return true;
        }
    }
}
