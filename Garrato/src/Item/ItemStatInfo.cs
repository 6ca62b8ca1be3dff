/*
 * Builds one tooltip stat row for an equippable item, optionally compared with whatever the same
 * character has equipped in the item's first slot. GetComparisonTooltip reads the stat through a
 * caller-supplied selector and stores it as value. It stores the difference from the equipped item
 * as relativeValue. Indent and LargeText set a field and return the same instance, so calls can be
 * chained after construction.
 */
using System;
using UnityEngine;

namespace Garrato.Item
{
    [Serializable]
    public class ItemStatInfo
    {
        public float value;
        public float relativeValue;
        public float originalValue;
        public string suffix;

        public string statName;
        public int indent = 0;
        public bool isLargeText = false;

        public ItemStatInfo otherColumn = null;

        public ItemStatInfo Indent(int indent)
        {
            this.indent = indent;
            return this;
        }

        public ItemStatInfo LargeText()
        {
            this.isLargeText = true;
            return this;
        }

        /// <summary>
        /// True if either the current or the original value is positive. GetComparisonTooltip
        /// defaults originalValue to -1, so a row built without one depends on value alone.
        /// </summary>
        public bool ShowsValueGreaterThanZero()
        {
            return value > 0 || originalValue > 0;
        }

        /// <summary>
        /// Returns default (null) in three cases: the item has no owning character, nothing sits in
        /// its first slot, or what sits there is not a T. Only the first slot from GetSlots is
        /// checked.
        /// </summary>
        public static T GetComparingItem<T>(EquipItem currentItem) where T : EquipItem
        {
            if(currentItem.Character == null)
                return default(T);

            ItemSlotType slotType = currentItem.GetSlots()[0];
            EquipItem equippedItem = currentItem.Character.equippedItems.GetItem(slotType);
            if(equippedItem == null)
                return default(T);
            return equippedItem as T;
        }

        /// <summary>
        /// Positive when currentItem scores higher. For example, a selector giving 12 on the
        /// current item and 8 on the equipped one yields 4. Returns 0 when there is nothing to
        /// compare, the same result as equal stats.
        /// </summary>
        protected static float GetComparisonRating<T>(EquipItem currentItem, Func<T, float> getValue) where T : EquipItem
        {
            // Get comparing item
            T comparingItem = GetComparingItem<T>(currentItem);
            if (comparingItem == null)
                return 0;

            float valueToCheck = getValue.Invoke(currentItem as T);
            float comparing = getValue.Invoke(comparingItem);
            return valueToCheck - comparing;
        }
        
        public static ItemStatInfo GetComparisonTooltip<T>(EquipItem currentItem, Func<T, float> getValue, string label, string suffix = "", float originalValue = -1, int indent = 0) where T : EquipItem
        {
            ItemStatInfo info = new ItemStatInfo();
            float comparison = GetComparisonRating(currentItem, getValue);
            info.value = getValue.Invoke(currentItem as T);
            info.relativeValue = comparison;
            info.originalValue = originalValue;
            info.suffix = suffix;
            info.statName = label;
            info.indent = indent;
            return info;
        }
    }
}
