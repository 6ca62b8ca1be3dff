/*
 * Shows an auto-save notice through the QueuedUI base, queuing each AutoSaveMessage as it arrives
 * between Initialize and Uninitialize.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class AutoSaveInfoUI : QueuedUI<GlobalSaveManager.AutoSaveMessage>, IInitializeUI
    {

        void IInitializeUI.Initialize()
        {
            Garrato.MessagingSystem.AddLegacyListener<GlobalSaveManager.AutoSaveMessage>(QueueData);
        }

        void IInitializeUI.Uninitialize()
        {
            Garrato.MessagingSystem.RemoveLegacyListener<GlobalSaveManager.AutoSaveMessage>(QueueData);

        }

        /// <summary>
        /// Reads no field of the message and sets no text; it returns true for every message.
        /// </summary>
        protected override bool ApplyData(GlobalSaveManager.AutoSaveMessage data)
        {
            return true;
        }
    }
}
