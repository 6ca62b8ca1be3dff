/*
 * A UI layer that pauses the game and combines the player's inventory with a small character
 * sheet. On open, it hooks item selection and fills the inventory from the player's. Each select
 * or unselect click then refreshes the sheet.
 */
using UnityEngine;

namespace Garrato.UI
{
    public class ComboScreenLayer : LayerUI
    {
        public InventoryUI playerInventory;
        public CharacterSheetSmallUI characterSheet;

        public override void OnOpen()
        {
            base.OnOpen();

            // Assigned rather than added, so reopening the layer replaces the handler instead of
            // stacking it.
            playerInventory.OnItemSelectAction = OnPlayerInventoryItemSelect;
            playerInventory.Init(PlayerCharacter.instance.Inventory);
        }

        public void OnPlayerInventoryItemSelect(InventorySlotUI slotUI, int mouse, bool selected, bool shift)
        {
            // A slot reported as selected is unselected and any other is selected; the mouse
            // button index is passed on.
            if (selected)
            {
                slotUI.item.OnInventoryUnselect(mouse);
            }
            else
            {
                slotUI.item.OnInventorySelect(mouse);
            }

            characterSheet.UpdateVisual();
        }

        public override PauseType PausesGame()
        {
            return PauseType.Pause;
        }
    }
}
