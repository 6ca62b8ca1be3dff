using System.Collections.Generic;
using Garrato.Item;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    /// <summary>
    /// A small floating tooltip for one item (its name and description) that follows the mouse
    /// while shown. Any number can exist; <see cref="HideTooltip"/> hides every shown one, for
    /// example when the inventory list they belong to is rebuilt.
    /// </summary>
    public class ItemTooltipInstanceUI : MonoBehaviour
    {
        private static readonly List<ItemTooltipInstanceUI> shown = new List<ItemTooltipInstanceUI>();

        [SerializeField] private GameObject root;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private bool followMouse = true;
        [SerializeField] private Vector3 mouseOffset = new Vector3(16f, -16f, 0f);

        public BaseItem Item { get; private set; }

        private GameObject Root => root != null ? root : gameObject;

        /// <summary>
        /// Hides every item tooltip that is showing.
        /// </summary>
        public static void HideTooltip()
        {
            // Hide removes from the list, so iterate over a copy.
            foreach (ItemTooltipInstanceUI tooltip in shown.ToArray())
            {
                if (tooltip != null)
                    tooltip.Hide();
            }
            shown.Clear();
        }

        public void Show(BaseItem item)
        {
            if (item == null)
            {
                Hide();
                return;
            }

            Item = item;
            if (titleText != null)
                titleText.text = item.GetFullItemName();
            if (descriptionText != null)
                descriptionText.text = item.GetTooltipDescription();

            Root.SetActive(true);
            if (!shown.Contains(this))
                shown.Add(this);
            FollowMouse();
        }

        public void Hide()
        {
            Item = null;
            shown.Remove(this);
            if (this != null)
                Root.SetActive(false);
        }

        private void LateUpdate()
        {
            if (Item != null)
                FollowMouse();
        }

        private void OnDisable()
        {
            shown.Remove(this);
        }

        private void FollowMouse()
        {
            if (followMouse)
                transform.position = Input.mousePosition + mouseOffset;
        }
    }
}
