/*
 * Binds the player's inventory to an InventoryUI and handles keyboard actions on it. Each enable
 * sets the select callback and initialises the UI with the player's inventory. Update drops the
 * selected item on the drop key when allowDrop is set. For a hovered quick-slot item, it also
 * toggles the shortcut and favourite entries for that item's stack. Selecting a slot calls the
 * item's own select or unselect handler and then refreshes the optional character sheet.
 */
using Garrato.Item;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.UI
{
    public class PlayerInventoryAttacher : MonoBehaviour
    {
        public InventoryUI playerInventory;
        public CharacterSheetSmallUI characterSheet;
        public bool allowDrop = true;

        public void OnEnable()
        {
            playerInventory.OnItemSelectAction = OnPlayerInventoryItemSelect;
            playerInventory.Init(PlayerCharacter.instance.Inventory, null);
        }

        public void Update()
        {
            if (allowDrop && InputManager.GetKeyDown("dropItem"))
            {
                playerInventory.DropSelected();
            }

            // The hovered item's key hints: a quick-slot key puts it in that slot (its own slot's key
            // takes it out), the favourites key adds or removes it as a favourite.
            BaseItem item = playerInventory.slotHoveredOver?.item;
            // When no slot is hovered, item is null and fails this type test, so no key is
            // checked.
            if (item is IQuickslotItem)
            {
                QuickSlotController quickSlots = PlayerCharacter.instance.QuickSlotController;
                ItemStack stack = PlayerCharacter.instance.Inventory.GetStack(item);
                // Every quick-slot key pressed this frame is handled. If the stack already sits in
                // slot 2, key 2 removes it; any other key adds a new QuickSlot for the stack at
                // that index.
                for (int i = 0; i < QuickSlotController.shortcutCount; i++)
                {
                    if (!InputManager.GetKeyDown("quickslot" + i)) continue;
                    if (quickSlots.GetShortcutIndex(stack) == i) quickSlots.RemoveShortcut(i);
                    else quickSlots.AddShortcut(i, new QuickSlot(stack));
                }
                if (InputManager.GetKeyDown("favoriteMenu"))
                {
                    if (quickSlots.ContainsFavorite(stack)) quickSlots.RemoveFavorite(stack);
                    else quickSlots.AddFavorite(new QuickSlot(stack));
                }
            }
        }

        public void OnPlayerInventoryItemSelect(InventorySlotUI slotUI, int mouse, bool selected, bool shift)
        {
            // When selected is true the item's unselect handler runs, otherwise its select
            // handler; the mouse button value is passed to either.
            if (selected)
            {
                slotUI.item.OnInventoryUnselect(mouse);
            }
            else
            {
                slotUI.item.OnInventorySelect(mouse);
            }

            // The sheet is refreshed after either handler runs, so it reflects any change they
            // made.
            if (characterSheet != null)
            {
                characterSheet.UpdateVisual();
            }
        }
    }
}
