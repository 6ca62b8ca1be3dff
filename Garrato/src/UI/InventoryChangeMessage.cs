/*
 * Builds a message listing inventory changes, each an item with a count, a gold amount or custom
 * text, via constructors and chainable Add methods.
 */
using System.Collections.Generic;
using Garrato.Item;

namespace Garrato.UI
{
    public class InventoryChangeMessage : MessageBase
    {
        public List<InventoryChangeItem> items = new List<InventoryChangeItem>();

        // constructor
        public InventoryChangeMessage()
        {
        }

        public InventoryChangeMessage(List<InventoryChangeItem> items)
        {
            // The caller's list is kept by reference, so later AddGold or AddText calls append to
            // that same list.
            this.items = items;
        }

        public InventoryChangeMessage(ItemData item, int count)
        {
            items = new List<InventoryChangeItem> { new InventoryChangeItem { item = item, count = count } };
        }

        /// <summary>
        /// Returning this lets calls chain: new InventoryChangeMessage(item, 2).AddGold(50) holds
        /// two entries, item first.
        /// </summary>
        public InventoryChangeMessage AddGold(int count)
        {
            items.Add(new InventoryChangeItem { isGold = true, count = count });
            return this;
        }
        
        public InventoryChangeMessage AddText(string text)
        {
            items.Add(new InventoryChangeItem { customText = text });
            return this;
        }
    }
}
