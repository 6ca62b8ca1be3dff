/*
 * Shows XP gains and merges gains that arrive while the panel is showing into one running total.
 * Messages go through TryQueueData, and ApplyData stores the last shown message in currentData.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class ShowXPGivenMessage : MessageBase
    {
        public int xp;
    }

    public class XPInfoUI : QueuedUI<ShowXPGivenMessage>, IInitializeUI
    {
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private string contentString;

        ShowXPGivenMessage currentData;

        void IInitializeUI.Initialize()
        {
            MessagingSystem.AddLegacyListener<ShowXPGivenMessage>(TryQueueData);
        }
        void IInitializeUI.Uninitialize()
        {
            MessagingSystem.RemoveLegacyListener<ShowXPGivenMessage>(TryQueueData);
        }


        void TryQueueData(ShowXPGivenMessage data)
        {
            if (animatedUI.isShowing)
            {
                // The incoming message itself is changed to hold the sum. For example, 50 on
                // screen plus a new 30 shows 80, and that message becomes currentData for the next
                // merge.
                data.xp += currentData.xp;
                ApplyData(data);
                animatedUI.ResetHideTimer();
                return;
            }
            QueueData(data);
        }
        protected override bool ApplyData(ShowXPGivenMessage data)
        {
            currentData = data;
            contentText.text = string.Format(contentString, data.xp);
            return true;
        }
    }

}
