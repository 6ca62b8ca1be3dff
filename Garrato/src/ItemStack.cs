using System.Collections.Generic;
using Garrato.Item;

namespace Garrato
{
    /// <summary>
    /// One row of an inventory: the units of a single item kind. Items lists every unit, so a
    /// stack of three holds three entries; a stackable instance moved in several times appears
    /// once per unit. The first unit is the one shown and used for the stack.
    /// </summary>
    public class ItemStack
    {
        private readonly List<BaseItem> items = new List<BaseItem>();

        public List<BaseItem> Items => items;

        /// <summary>
        /// Null once the stack has been emptied, which is how holders of an old stack (quick
        /// slots) tell that it is gone.
        /// </summary>
        public BaseItem Item => items.Count > 0 ? items[0] : null;

        public int Count => items.Count;

        public ItemData ItemData => Item?.itemData;

        public ItemStack()
        {
        }

        public ItemStack(BaseItem item)
        {
            if (item != null)
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// True when the item is a unit of this stack or could be added to it: the same instance,
        /// or a stackable item of the same data with the same stolen flag.
        /// </summary>
        public bool IsStackable(BaseItem item)
        {
            BaseItem first = Item;
            if (first == null || item == null)
            {
                return false;
            }
            if (first == item || items.Contains(item))
            {
                return true;
            }
            return first.itemData != null && first.itemData.stackable.Get() && first.IsStackableWith(item);
        }

        public bool Contains(BaseItem item)
        {
            return items.Contains(item);
        }

        /// <summary>
        /// Number of entries that are this exact instance.
        /// </summary>
        public int CountInstance(BaseItem item)
        {
            int count = 0;
            foreach (BaseItem unit in items)
            {
                if (unit == item)
                {
                    count++;
                }
            }
            return count;
        }

        public void Add(BaseItem item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Removes one entry of this instance; false if the stack does not hold it.
        /// </summary>
        public bool Remove(BaseItem item)
        {
            return items.Remove(item);
        }

        /// <summary>
        /// Removes and returns the last unit, leaving the first (shown) unit in place for as long
        /// as possible.
        /// </summary>
        public BaseItem RemoveLast()
        {
            if (items.Count == 0)
            {
                return null;
            }
            BaseItem last = items[items.Count - 1];
            items.RemoveAt(items.Count - 1);
            return last;
        }

        public float GetWeight()
        {
            float weight = 0;
            foreach (BaseItem unit in items)
            {
                weight += unit.GetFullItemWeight();
            }
            return weight;
        }
    }
}
