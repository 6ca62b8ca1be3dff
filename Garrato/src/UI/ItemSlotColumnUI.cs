/*
 * Cell for one column of an item slot row, sized from the column's preferred and flexible widths
 * and showing a text value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

namespace Garrato.UI
{
    public class ItemSlotColumnUI : MonoBehaviour
    {
        public LayoutElement layoutElement;

        public TMP_Text text;

        public void Init(ItemCategory.CategoryColumn column, string value)
        {
            layoutElement.flexibleWidth = column.flexibleWidth;
            layoutElement.preferredWidth = column.preferedWidth;
            text.text = value;
        }

        /// <summary>
        /// Changes only the text, leaving the widths set by Init.
        /// </summary>
        public void SetText(string value)
        {
            text.text = value;
        }
    }
}
