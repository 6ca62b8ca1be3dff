/*
 * Shows the text of each GenericMessage as a queued HUD notice, with the listener removed in both
 * Uninitialize and OnDestroy.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class GenericMessage: MessageBase
    {
        public string content;
    }

    public class GenericInfoUI : QueuedUI<GenericMessage>, IInitializeUI
    {
        [SerializeField] TMP_Text contentText;

        void IInitializeUI.Initialize()
        {
            Garrato.MessagingSystem.AddLegacyListener<GenericMessage>(QueueData);
        }

        void IInitializeUI.Uninitialize()
        {
            Garrato.MessagingSystem.RemoveLegacyListener<GenericMessage>(QueueData);

        }

        private void OnDestroy()
        {
            Garrato.MessagingSystem.RemoveLegacyListener<GenericMessage>(QueueData);
        }

        protected override bool ApplyData(GenericMessage data)
        {
            // Formatting with no arguments still parses braces: doubled braces show as single
            // ones, and a placeholder such as {0} throws.
            contentText.text = string.Format(data.content);

            return true;
        }
    }
}
