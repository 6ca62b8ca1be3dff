using System;
using System.Collections.Generic;
using Garrato.Item;
using Garrato.UI;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// An inventory tab: which items it shows, how they look by default and which columns its rows
    /// have (the first column is the default sort).
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Item/Item Category")]
    public class ItemCategory : ScriptableObject
    {
        /// <summary>
        /// What a column shows and sorts by.
        /// </summary>
        public enum ColumnType
        {
            Name,
            Count,
            Value,
            Weight,
            /// <summary>
            /// An item stat from GetItemStatInfos, looked up by itemName.
            /// </summary>
            Stat
        }

        [Serializable]
        public class CategoryColumn
        {
            /// <summary>
            /// Header text; null keeps the button's own text.
            /// </summary>
            public string label;
            public ColumnType type;
            /// <summary>
            /// Name of the item stat for Stat columns (an ItemStatInfo.statName).
            /// </summary>
            public string itemName;
            public float preferedWidth = 100;
            public float flexibleWidth = 0;

            /// <summary>
            /// Text of this column for a row of count units; fakeValue replaces the money value
            /// (trade prices).
            /// </summary>
            public string GetValue(BaseItem item, int count, InventoryUI.ItemValue? fakeValue = null)
            {
                if (item == null)
                {
                    return "";
                }
                switch (type)
                {
                    case ColumnType.Name:
                        return count > 1 ? $"{item.GetFullItemName()} ({count})" : item.GetFullItemName();
                    case ColumnType.Count:
                        return count.ToString();
                    case ColumnType.Value:
                        return (fakeValue.HasValue ? fakeValue.Value.value : item.GetFullItemMoneyValue()).ToString();
                    case ColumnType.Weight:
                        return item.GetFullItemWeight().ToString("0.##");
                    case ColumnType.Stat:
                        ItemStatInfo info = GetStatInfo(item);
                        return info == null ? "-" : info.value.ToString("0.##") + (info.suffix ?? "");
                }
                return "";
            }

            /// <summary>
            /// Sort order of two rows by this column: names alphabetically, everything else by
            /// number, rows without the stat last.
            /// </summary>
            public int Compare(BaseItem a, int countA, BaseItem b, int countB)
            {
                if (a == null || b == null)
                {
                    return (a == null).CompareTo(b == null);
                }
                if (type == ColumnType.Name)
                {
                    return string.Compare(a.GetFullItemName(), b.GetFullItemName(), StringComparison.CurrentCultureIgnoreCase);
                }
                return GetSortValue(a, countA).CompareTo(GetSortValue(b, countB));
            }

            private float GetSortValue(BaseItem item, int count)
            {
                switch (type)
                {
                    case ColumnType.Count:
                        return count;
                    case ColumnType.Value:
                        return item.GetFullItemMoneyValue();
                    case ColumnType.Weight:
                        return item.GetFullItemWeight();
                    case ColumnType.Stat:
                        ItemStatInfo info = GetStatInfo(item);
                        return info == null ? float.MinValue : info.value;
                }
                return 0;
            }

            private ItemStatInfo GetStatInfo(BaseItem item)
            {
                List<ItemStatInfo> infos = item.GetItemStatInfos();
                if (infos == null)
                {
                    return null;
                }
                foreach (ItemStatInfo info in infos)
                {
                    if (info != null && info.statName == itemName)
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        public string categoryName;
        public Sprite categoryIcon;
        /// <summary>
        /// Icon for items of this category that have none of their own.
        /// </summary>
        public Sprite defaultItemIcon;
        public Color categoryColor = Color.white;
        /// <summary>
        /// A quest tab: it shows every quest item, whatever its own category.
        /// </summary>
        public bool questItems;
        public List<CategoryColumn> columns = new List<CategoryColumn>();

        public bool Contains(BaseItem item)
        {
            if (item == null || item.itemData == null)
            {
                return false;
            }
            if (questItems)
            {
                return item.itemData.questItem.Get();
            }
            return item.itemData.category.Get() == this;
        }
    }
}
