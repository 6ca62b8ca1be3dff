/*
 * Carries one inventory change: an item or gold flag, custom text, count.
 */
using Garrato.Item;

namespace Garrato.UI
{
    public class InventoryChangeItem
    {
        public ItemData item;
        public bool isGold;
        public string customText;
        public int count;
    }
}
