using Garrato.Utility;
using UnityEngine;

namespace Garrato.UI
{
    public class PlayerInventoryAttacher : MonoBehaviour
    {
        public InventoryUI playerInventory;
        public CharacterSheetSmallUI characterSheet;
        public bool allowDrop = true;

        /// <summary>
        /// The select callback is set before Init so that it is in place once the inventory is
        /// bound.
        /// </summary>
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
        }

        /// <summary>
        /// The "selected" flag describes the state before the click: an already selected item is
        /// unselected, and otherwise it is selected.
        /// </summary>
        public void OnPlayerInventoryItemSelect(InventorySlotUI slotUI, int mouse, bool selected, bool shift)
        {
            if (selected)
            {
                slotUI.item.OnInventoryUnselect(mouse);
            }
            else
            {
                slotUI.item.OnInventorySelect(mouse);
            }

            if (characterSheet != null)
            {
                characterSheet.UpdateVisual();
            }
        }
    }
}
