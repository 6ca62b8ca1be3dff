/*
 * Shows an icon and count for the item the player has equipped in one slot, when that item
 * implements IItemCountItem and its ShowItemCount is true. Equip, unequip and inventory-change
 * events on the player call RefreshItem, which only caches the equipped item as IItemCountItem, or
 * null. Update then reads the icon and count from that cached object every frame, so a count that
 * changes without an event still shows. Subscribing needs PlayerCharacter.instance to exist when
 * the component is enabled.
 */
using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class ItemCountUI : MonoBehaviour
    {
        [SerializeField] Image iconImage;
        [SerializeField] TMP_Text countText;
        [SerializeField] ItemSlotType slotToCheck = ItemSlotType.Weapon;
        IItemCountItem itemCountObject;

        private void OnEnable()
        {
            if (PlayerCharacter.instance == null)
                return;
            PlayerCharacter.instance.OnUnEquip += OnEquip;
            PlayerCharacter.instance.OnEquip += OnEquip;
            PlayerCharacter.instance.Inventory.OnInventoryChange += RefreshItem;
            RefreshItem();
        }
        private void OnDisable()
        {
            if (PlayerCharacter.instance == null)
                return;
            PlayerCharacter.instance.OnUnEquip -= OnEquip;
            PlayerCharacter.instance.OnEquip -= OnEquip;
            PlayerCharacter.instance.Inventory.OnInventoryChange -= RefreshItem;
        }
        /// <summary>
        /// Both equip and unequip events come here. The item argument is ignored because
        /// RefreshItem reads the slot again.
        /// </summary>
        void OnEquip(BaseItem item)
        {
            RefreshItem();
        }
        void RefreshItem()
        {
            BaseItem item = PlayerCharacter.instance.equippedItems.GetItem(slotToCheck);
            if (item is not IItemCountItem itemCountItem)
            {
                itemCountObject = null;
                return;
            }
            itemCountObject = itemCountItem;
        }
        private void Update()
        {
            if (itemCountObject != null && itemCountObject.ShowItemCount)
            {
                iconImage.enabled = true;
                countText.enabled = true;
                iconImage.sprite = itemCountObject.GetIcon();
                countText.text = itemCountObject.GetItemCount().ToString();
            }
            else
            {
                iconImage.enabled = false;
                countText.enabled = false;
            }
        }
    }
}
