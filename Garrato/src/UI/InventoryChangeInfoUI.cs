/*
 * Shows inventory changes as queued HUD notices, one line per item entry in the message.
 * TryQueueData passes every message straight to QueueData.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class InventoryChangeInfoUI : QueuedUI<InventoryChangeMessage>, IInitializeUI
    {
        [SerializeField] TMP_Text contentText;

        [SerializeField] string removedString = "Removed {0}x {1}";
        [SerializeField] string addedString = "Added {0}x {1}";
        void IInitializeUI.Initialize()
        {
            Garrato.MessagingSystem.AddLegacyListener<InventoryChangeMessage>(TryQueueData);
        }

        void IInitializeUI.Uninitialize()
        {
            Garrato.MessagingSystem.RemoveLegacyListener<InventoryChangeMessage>(TryQueueData);
        }


        private void TryQueueData(InventoryChangeMessage data)
        {
   
            QueueData(data);
        }

        protected override bool ApplyData(InventoryChangeMessage data)
        {
            string displayString = "";
            for (int i = 0; i < data.items.Count; i++)
            {
                var item = data.items[i];
                // Custom text replaces the generated line for that entry.
                if(!string.IsNullOrEmpty(item.customText))
                {
                    displayString += item.customText;
                }
                else
                {
                    // Gold entries use the fixed name "Gold" instead of an item name.
                    var itemName = item.isGold ? "Gold" : item.item.itemName.Get();
                    if (item.count < 0)
                    {
                        // Formats take {0} as the count's magnitude and {1} as the name, so -3
                        // potions reads "Removed 3x" followed by the name.
                        displayString += string.Format(removedString, Mathf.Abs(item.count), itemName);
                    }
                    else if (item.count > 0)
                    {
                        displayString += string.Format(addedString, Mathf.Abs(item.count), itemName);
                    }
                }

                // A zero count adds no text but still gets a line break, which leaves an empty
                // line.
                if (i < data.items.Count - 1)
                    displayString += "\n";
            }
            contentText.text = displayString;

            return true;
        }
    }
}
