/*
 * Shows the outcome of a stat check sent as StatCheckTriedMessage. ApplyData plays the success or
 * fail clip, sets the matching header and shows the message's context text. checkType travels with
 * the message but is not read here.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class StatCheckTriedMessage : MessageBase
    {
        public bool succeeded;
        public string checkType;
        public string context;
    }

    public class SkillCheckInfoUI : QueuedUI<StatCheckTriedMessage>, IInitializeUI
    {
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private string failHeaderText;
        [SerializeField] private string successHeaderText;

        [SerializeField] private RaltadexAudioClip failClip;
        [SerializeField] private RaltadexAudioClip successClip;

        void IInitializeUI.Initialize()
        {
            MessagingSystem.AddLegacyListener<StatCheckTriedMessage>(QueueData);
        }
        void IInitializeUI.Uninitialize()
        {
            MessagingSystem.RemoveLegacyListener<StatCheckTriedMessage>(QueueData);
        }
        /// <summary>
        /// Removes the listener when the object is destroyed as well, not only in Uninitialize.
        /// </summary>
        void OnDestroy()
        {
            MessagingSystem.RemoveLegacyListener<StatCheckTriedMessage>(QueueData);
        }
        protected override bool ApplyData(StatCheckTriedMessage data)
        {
            SoundManager.PlayAudio(data.succeeded ? successClip : failClip, MixerGroup.ui);
            // Unlike the lockpick panel, these header strings are used as they are, not as format
            // strings.
            headerText.text = data.succeeded ? successHeaderText : failHeaderText;
            contentText.text = data.context;
            return true;
        }
    }
}
