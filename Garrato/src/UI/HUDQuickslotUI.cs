/*
 * Mirrors the player's quick slot shortcuts on the HUD. Awake subscribes to quick slot, inventory
 * and equip events, then builds once. BuildItems recreates one HUDQuickSlotItemUI per shortcut in
 * display order, while count changes and hand-item equip changes only refresh existing items.
 * buildSlots is indexed by display position, with null holding the place of each empty slot that
 * is not shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    public class HUDQuickslotUI : MonoBehaviour
    {
        public Transform listRoot;
        public GameObject slotItemPrefab;
        public bool showAllSlots;
        List<HUDQuickSlotItemUI> buildSlots;

        private void Awake()
        {
            //Hook up events for updates to visuals

            PlayerCharacter.instance.QuickSlotController.OnChange += BuildItems;
            PlayerCharacter.instance.QuickSlotController.OnCountChange += OnCountChange;
            PlayerCharacter.instance.Inventory.OnInventoryChange += UpdateCounts;

            //Both on equip and on unequip, we want to update the visual
            System.Action<Item.BaseItem> equipchange = (i) =>
            {
                // Only hand item changes refresh the selection state of the slots.
                if (i is Item.HandItem)
                {
                    UpdateItemSlots();
                }
            };
            PlayerCharacter.instance.OnEquip += equipchange;
            PlayerCharacter.instance.OnUnEquip += equipchange;


            //Incase of when we just load in with something assigned
            BuildItems();
        }

        private void OnCountChange(int index)
        {
            // Maps a shortcut index to its list position: index 3 is position 2, and index 0 is
            // position 9, which is the last position when there are ten shortcuts.
            var slot = index - 1;
            if(slot == -1)
            {
                slot = 9;
            }
            buildSlots[slot].UpdateCount();
        }

        void UpdateItemSlots()
        {
            foreach (var slot in buildSlots)
            {
                slot?.UpdateSelected();
            }
        }

        void UpdateCounts()
        {
            foreach (var slot in buildSlots)
            {
                slot?.UpdateCount();
            }
        }

        void BuildItems()
        {
            //Cleanup previous items
            if (buildSlots != null)
            {
                foreach (var slot in buildSlots)
                {
                    // Each old item runs its own Cleanup before the list is replaced.
                    slot?.Cleanup();
                }
            }
            buildSlots = new List<HUDQuickSlotItemUI>();


            //Remove all items
            for (int i = listRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(listRoot.GetChild(i).gameObject);
            }

            var equipment = PlayerCharacter.instance.QuickSlotController.GetShortcuts();

            for (int i = 0; i < Item.QuickSlotController.shortcutCount; i++)
            {
                //Slots are shown as 1..9 then 0, aligned with quickslot indexes
                int finalIndex = i + 1;
                // Example: with ten shortcuts, i = 9 gives 10, which wraps to 0, so the 0 slot is
                // built last.
                if (finalIndex >= Item.QuickSlotController.shortcutCount)
                    finalIndex = 0;

                if (equipment[finalIndex]?.Stack?.Item == null)
                {
                    if (!showAllSlots)
                    {
                        // The null keeps later positions lined up with their shortcut indexes.
                        buildSlots.Add(null);
                        continue;
                    }
                }

                // When showAllSlots is set, empty shortcuts get an item too.
                HUDQuickSlotItemUI buildSlotItem = Instantiate(slotItemPrefab, listRoot).GetComponent<HUDQuickSlotItemUI>();
                //Build to be able to manage the counter change
                buildSlotItem.Init(finalIndex, equipment[finalIndex]);

                buildSlots.Add(buildSlotItem);
            }

        }
    }


}
