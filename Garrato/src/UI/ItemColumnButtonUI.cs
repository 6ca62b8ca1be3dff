/*
 * Header button for one sort column: Start applies the column's label and widths and wires the
 * click, and each click flips this button's sort direction and passes it to the owning
 * InventoryUI.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

namespace Garrato.UI
{
    public class ItemColumnButtonUI : MonoBehaviour
    {
        public Button button;
        public LayoutElement layoutElement;
        public TMP_Text text;
        [NonSerialized]
        public ItemCategory.CategoryColumn column;
        [NonSerialized]
        public InventoryUI inventory;
        private bool reverse;

        public void Start()
        {
            if (column != null)
            {
                if (column.label != null)
                {
                    text.text = column.label;
                }
                layoutElement.preferredWidth = column.preferedWidth;
                layoutElement.flexibleWidth = column.flexibleWidth;
            }
            button.onClick.AddListener(OnClick);
        }

        public void OnClick()
        {
            // The flag belongs to this button and starts false, so the first click sorts reversed
            // and the next one ascending.
            reverse = !reverse;
            inventory.SelectColumn(column, reverse);
        }
    }
}
