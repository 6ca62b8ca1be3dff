/*
 * Shows faction bounty changes as queued HUD notices. TryQueueData merges a plain change into the
 * notice on screen, or into the head of the queue, when the faction matches, and queues it
 * otherwise. ApplyData picks a header, fills the texts, and keeps the message in currentData for
 * later merges.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class BountyChangeMessage: MessageBase
    {
        public bool isSet;
        public Faction faction;
        public int bounty;
    }
    public class BountyInfoUI : QueuedUI<BountyChangeMessage>, IInitializeUI
    {
        [SerializeField] TMP_Text contentText;
        [SerializeField] TMP_Text headerText;

        [SerializeField] string bountyGainHeader;
        [SerializeField] string bountyLossHeader;
        [SerializeField] string bountySetHeader;

        private BountyChangeMessage currentData;

        void IInitializeUI.Initialize()
        {
            Garrato.MessagingSystem.AddLegacyListener<BountyChangeMessage>(TryQueueData);
        }

        void IInitializeUI.Uninitialize()
        {
            Garrato.MessagingSystem.RemoveLegacyListener<BountyChangeMessage>(TryQueueData);
        }

        /// <summary>
        /// Set messages never merge. While a notice shows, a non-matching message skips the queue
        /// check and is queued directly. Adding to the peeked message changes the queued instance
        /// itself, because the message is a class.
        /// </summary>
        private void TryQueueData(BountyChangeMessage data)
        {
            if(animatedUI.isShowing)
            {
                if(currentData.faction == data.faction && !currentData.isSet && !data.isSet)
                {
                    // Example: 50 is on screen and 30 more arrives for that faction, so 80 is
                    // shown and the hide timer restarts.
                    data.bounty += currentData.bounty;
                    ApplyData(data);
                    animatedUI.ResetHideTimer();
                    return;
                }
            }
            else if(queuedData.Count > 0)
            {
                var first = queuedData.Peek();
                if (first.faction == data.faction && !first.isSet && !data.isSet)
                {
                    first.bounty += data.bounty;
                    return;
                }
            }

            //Base case for when not showing and we don't have a queued item
            //If we do have a queued event of the same faction, then we want to keep them separate so their order stays
            QueueData(data);
        }

        protected override bool ApplyData(BountyChangeMessage data)
        {
            currentData = data;
            // Zero counts as a loss. Headers take {0} as the bounty and {1} as the faction title.
            string header = data.isSet ? bountySetHeader : data.bounty > 0 ? bountyGainHeader : bountyLossHeader;
            headerText.text = string.Format(header, data.bounty, data.faction.title);
            contentText.text = data.faction.title;
            return true;
        }
    }
}
