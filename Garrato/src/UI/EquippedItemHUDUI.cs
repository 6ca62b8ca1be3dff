/*
 * Keeps the HUD's equipped-weapon and ammo icons in step with the player. The component subscribes
 * to equip, unequip, inventory add and inventory remove events while enabled, and every change
 * rebuilds all slots. The ammo count text shows the ammo stack's count when an ammo slot is drawn.
 * In one other case, described below, it shows the weapon's own count instead. A slot is only
 * created for items that implement IEquippedHUDItem with ShowInHud set.
 */
using UnityEngine;
using TMPro;
using Garrato.Item;

namespace Garrato.UI
{
    public class EquippedItemHUDUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject slotPrefab = default;
        [SerializeField]
        private GameObject ammoSlotPrefab = default;
        [SerializeField]
        private Transform mainWeaponTransform = default;
        [SerializeField]
        private Transform ammoTransform = default;
        [SerializeField]
        private TMP_Text ammoCount = default;
        [SerializeField]
        private Transform ammoContainerTransform = default;

        void OnEnable()
        {
            PlayerCharacter.instance.OnEquip += OnItemChange;
            PlayerCharacter.instance.OnUnEquip += OnItemChange;

            var inventory = PlayerCharacter.instance.Inventory;
            inventory.OnAddItem += OnItemChange;
            inventory.OnRemoveItem += OnItemChange;

            // Builds the slots right away, so the HUD is correct even if no event fires after
            // enabling.
            UpdateSlots();
        }

        void OnDisable()
        {
            PlayerCharacter.instance.OnEquip -= OnItemChange;
            PlayerCharacter.instance.OnUnEquip -= OnItemChange;

            // The inventory can already be gone when this is disabled, so its events are only
            // unsubscribed if it still exists.
            if (PlayerCharacter.instance.Inventory != null)
            {
                var inventory = PlayerCharacter.instance.Inventory;
                inventory.OnAddItem -= OnItemChange;
                inventory.OnRemoveItem -= OnItemChange;
            }
        }

        void OnItemChange(BaseItem item)
        {
            UpdateSlots();
        }

        void UpdateSlots()
        {
            // Clear all
            for (int i = 0; i < mainWeaponTransform.childCount; i++)
            {
                // Destroy removes the objects at the end of the frame, so the child count stays
                // fixed during this loop.
                Destroy(mainWeaponTransform.GetChild(i).gameObject);
            }
            for (int i = 0; i < ammoTransform.childCount; i++)
            {
                Destroy(ammoTransform.GetChild(i).gameObject);
            }
            ammoCount.text = "";

            // Create slots
            EquipItem ammoItem = PlayerCharacter.instance.equippedItems.GetItem(ItemSlotType.Arrow);
            ItemStack ammoStack = ammoItem == null ? null : PlayerCharacter.instance.Inventory.GetStack(ammoItem);
            // The weapon's count goes into the ammo text only when an ammo stack exists but no
            // ammo slot was drawn for it.
            bool addWeaponCount = ammoStack != null && !TryCreateAmmoSlot(ammoItem, ammoStack.Count);
            EquipItem weaponItem = PlayerCharacter.instance.equippedItems.GetItem(ItemSlotType.Weapon);
            ItemStack weaponStack = PlayerCharacter.instance.Inventory.GetStack(weaponItem);
            // A weapon with no stack counts as 1, so its count is not shown.
            if (weaponItem != null) TryCreateMainWeaponSlot(weaponItem, weaponStack?.Count ?? 1, addWeaponCount);

            // Turn off the ammo count backdrop (via its parent node) if we don't have ammo
            if (ammoStack == null)
            {
                ammoContainerTransform.gameObject.SetActive(false);
            }
            else
            {
                // The ammo container stays visible only if the ammo item is a HUD item with
                // ShowInHud set.
                bool showAmmo = ammoItem as IEquippedHUDItem != null && (ammoItem as IEquippedHUDItem).ShowInHud;
                ammoContainerTransform.gameObject.SetActive(showAmmo);
            }
        }

        /// <summary>
        /// Returns false without drawing anything when the item is not a HUD item or is hidden from
        /// the HUD. The caller then falls back to the weapon count.
        /// </summary>
        bool TryCreateAmmoSlot(EquipItem item, int count)
        {
            var equipped = item as IEquippedHUDItem;
            if (item == null || equipped == null)
                return false;

            if (!equipped.ShowInHud)
                return false;

            Instantiate(ammoSlotPrefab, ammoTransform).GetComponent<EquippedItemSlotUI>().Init(item);
            ammoCount.text = count.ToString();
            return true;
        }

        void TryCreateMainWeaponSlot(EquipItem item, int count, bool addWeaponCount)
        {
            var equipped = item as IEquippedHUDItem;
            if (item == null || equipped == null)
                return;

            if (!equipped.ShowInHud)
                return;

            Instantiate(slotPrefab, mainWeaponTransform).GetComponent<EquippedItemSlotUI>().Init(item);

            // A weapon count of 1 is never written, so the text stays empty from the clear in
            // UpdateSlots.
            if (addWeaponCount && count > 1)
            {
                ammoCount.text = count.ToString();
            }
        }
    }
}
