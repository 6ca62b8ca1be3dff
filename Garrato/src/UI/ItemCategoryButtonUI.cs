/*
 * A tab button that stores its owning InventoryUI and category in Initialize and forwards each
 * click to InventoryUI.SelectCategory with that category. It keeps no selection flag of its own:
 * UpdateSelected only changes how it looks, and the owning view holds the actual selection.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    /// <summary>
    /// One category tab of an inventory view. A null category stands for all items. Clicking it
    /// selects the category in the owning view.
    /// </summary>
    public class ItemCategoryButtonUI : MonoBehaviour
    {
        public Button button;
        public Image iconImage;
        public Image selectedImage;
        public Color selectedColor = Color.white;
        public Color unselectedColor = new Color(1, 1, 1, 0.5f);

        private InventoryUI inventory;
        private ItemCategory category;

        public ItemCategory Category => category;

        /// <summary>
        /// With a null category the icon is left as the prefab or SetIcon set it. The button falls
        /// back to a Button on this object.
        /// </summary>
        public void Initialize(InventoryUI inventory, ItemCategory category)
        {
            this.inventory = inventory;
            this.category = category;
            if (category != null)
            {
                SetIcon(category.categoryIcon);
            }
            if (button == null)
            {
                button = GetComponent<Button>();
            }
            if (button != null)
            {
                button.onClick.AddListener(OnClick);
            }
        }

        public void SetIcon(Sprite icon)
        {
            if (iconImage != null)
            {
                iconImage.sprite = icon;
                // Hiding the Image when there is no sprite keeps it from drawing as a plain filled
                // rectangle.
                iconImage.enabled = icon != null;
            }
        }

        /// <summary>
        /// Unselected icons use unselectedColor, which defaults to white at half alpha.
        /// </summary>
        public void UpdateSelected(bool selected)
        {
            if (selectedImage != null)
            {
                selectedImage.enabled = selected;
            }
            if (iconImage != null)
            {
                iconImage.color = selected ? selectedColor : unselectedColor;
            }
        }

        public void OnClick()
        {
            // inventory is only set in Initialize, so Initialize has to run before any click.
            inventory.SelectCategory(category);
        }
    }
}
