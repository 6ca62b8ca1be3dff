/*
 * Keeps a character's equipment as a list of typed slots. An item that spans several slot types is
 * stored by reference in each of those slots. Slots are created with BuildSlots or AddSlot, filled
 * through SetItem or AutoEquipInventory, and cleared by item or by slot. Queries that list items
 * deduplicate by reference, so a multi-slot item counts once. SaveEquipState and LoadEquipState
 * store equipment as indices into an Inventory's item list, so both must see that list in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    public class ItemSlot
    {
        public EquipItem item;
        public ItemSlotType slotType;
    }

    public class CharacterEquippedSlots
    {
        /// <summary>
        /// index is the item's position in Inventory.Items; LoadEquipState recomputes the slots
        /// from the item rather than reading this list.
        /// </summary>
        public struct EquippedItemState
        {
            public int index;
            public List<ItemSlotType> slots;
        }

        /// <summary>
        /// Each index is looked up in the inventory, and out-of-range indices are logged and
        /// skipped. Slots come from the item's GetEmptySlotList with true as its first argument,
        /// and an item with no slot list is skipped. When a custom equip function is given, it
        /// receives the slots and item, and SetItem is not called.
        /// </summary>
        public void LoadEquipState(Inventory inventory, List<EquippedItemState> items, Action<List<ItemSlotType>, EquipItem> customEquipFunction = null)
        {
            List<BaseItem> inventoryItems = inventory.Items;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].index >= inventoryItems.Count)
                {
                    Debug.LogError("Could not load equipped item " + items[i].index);
                    continue;
                }

                List<ItemSlotType> slots = ((EquipItem)inventoryItems[items[i].index]).GetEmptySlotList(true, this);
                EquipItem equippedItem = (EquipItem)inventoryItems[items[i].index];
                
                if(slots == null)
                {
                    Debug.Log("Slots are Null");
                    continue;
                }
                
                if (equippedItem == null)
                {
                    Debug.Log("Found invalid item when loading equip state...");
                    continue;
                }

                if (customEquipFunction != null)
                {
                    customEquipFunction(slots, equippedItem);
                    continue;
                }

                // Equip item
                SetItem(slots, equippedItem);
            }
        }

        /// <summary>
        /// Stores one entry per distinct equipped item, found by reference in the inventory;
        /// equipped items missing from the inventory get index -1 and are left out.
        /// </summary>
        public List<EquippedItemState> SaveEquipState(Inventory inventory)
        {
            List<EquippedItemState> returnVal = new List<EquippedItemState>();
            List<BaseItem> items = inventory.Items;

            foreach (var equippedItem in GetAllItems())
            {
                // Find item
                int index = items.IndexOf(equippedItem);
                EquippedItemState currItem = new EquippedItemState() { index = index };
                if (index >= 0)
                {
                    returnVal.Add(currItem);
                }
            }

            return returnVal;
            
        }
        
        public List<ItemSlot> slotList = new List<ItemSlot>();

        /// <summary>
        /// Recreates every slot type in the same order. With newItems true, each occupied slot gets
        /// an instance created from the equipped item's ItemData; otherwise the copy shares the
        /// same item references.
        /// </summary>
        public CharacterEquippedSlots Copy(bool newItems)
        {
            CharacterEquippedSlots copyEquipSlot = new CharacterEquippedSlots();
            // Move leveled equipment into new list
            foreach (var itemSlot in slotList)
            {
                var copySlot = copyEquipSlot.AddSlot(itemSlot.slotType);
                if (itemSlot.item != null)
                {
                    if (newItems)
                    {
                        copySlot.item = (EquipItem)ItemData.CreateItemInstance(itemSlot.item.itemData, null);
                    }
                    else
                    {
                        copySlot.item = itemSlot.item;
                    }
                }
            }

            return copyEquipSlot;
        }

        /// <summary>
        /// Adds one slot per ItemSlotType value. AddSlot does not check for duplicates, so a second
        /// call doubles the slots, and GetSlot keeps returning the first slot of each type.
        /// </summary>
        public void BuildSlots()
        {
            foreach (ItemSlotType itemSlotType in (ItemSlotType[])Enum.GetValues(typeof(ItemSlotType)))
            {
                AddSlot(itemSlotType);
            }
        }

        public bool ContainsItem(EquipItem item)
        {
            foreach (var itemSlot in slotList)
            {
                if (itemSlot.item == item)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears every slot holding this exact instance, so a multi-slot item is fully removed;
        /// returns false when the item was not equipped.
        /// </summary>
        public bool RemoveBaseItem(EquipItem item)
        {
            bool removed = false;
            foreach (var itemSlot in slotList)
            {
                if (itemSlot.item == item)
                {
                    itemSlot.item = null;
                    removed = true;
                }
            }
            return removed;
        }

        /// <summary>
        /// Puts the same item reference into each listed slot, replacing whatever those slots held.
        /// </summary>
        public void SetItem(List<ItemSlotType> slotList, EquipItem item)
        {
            foreach (var itemSlotType in slotList)
            {
                GetSlot(itemSlotType).item = item;
            }
        }

        /// <summary>
        /// Returns null both for an empty slot and for a slot type this instance never added.
        /// </summary>
        public EquipItem GetItem(ItemSlotType slot)
        {
            if (GetSlot(slot) == null)
            {
                return null;
            }
            return GetSlot(slot).item;
        }

        /// <summary>
        /// Reads only the first slot type; a multi-slot item placed with SetItem holds the same
        /// reference in every listed slot, so that one slot identifies it.
        /// </summary>
        public EquipItem GetItem(List<ItemSlotType> slotList)
        {
            if (slotList == null)
            {
                return null;
            }
            if (slotList.Count == 0)
            {
                return null;
            }
            return GetItem(slotList[0]);
        }

        /// <summary>
        /// Looks up the item in the given slot, then clears every slot holding that item, so
        /// removing a two-slot item from one of its slots frees both.
        /// </summary>
        public void RemoveItem(ItemSlotType slot)
        {
            BaseItem item = GetSlot(slot).item;
            foreach (var itemSlot in slotList)
            {
                if (itemSlot.item == item)
                {
                    itemSlot.item = null;
                }
            }
        }

        public void RemoveItem(List<ItemSlotType> slotList)
        {
            RemoveItem(slotList[0]);
        }

        /// <summary>
        /// Linear search that returns the first slot of the given type, or null when none exists.
        /// </summary>
        public ItemSlot GetSlot(ItemSlotType slot)
        {
            ItemSlot returnVal = null;
            for (int i = 0; i < slotList.Count; i++)
            {
                if (slotList[i].slotType == slot)
                {
                    returnVal = slotList[i];
                    break;
                }
            }
            return returnVal;
        }

        public ItemSlot AddSlot(ItemSlotType type)
        {
            ItemSlot returnVal = new ItemSlot();
            returnVal.slotType = type;
            slotList.Add(returnVal);
            return returnVal;
        }

        /// <summary>
        /// Counts distinct equipped instances whose ItemData is item or, with passesIfParent, whose
        /// data has item in its parent chain. A two-slot item counts once, so count 2 needs two
        /// separate matching items.
        /// </summary>
        public bool ContainsItemData(ItemData item, int count, bool passesIfParent = false)
        {
            List<EquipItem> foundItems = new List<EquipItem>();
            for (int i = 0; i < slotList.Count; i++)
            {
                if (slotList[i].item != null)
                {
                    if (slotList[i].item.itemData == item || (passesIfParent && slotList[i].item.itemData.HasParentInChain(item)))
                    {
                        if (!foundItems.Contains(slotList[i].item))
                        {
                            foundItems.Add(slotList[i].item);
                            if (foundItems.Count >= count)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public List<EquipItem> GetAllItems()
        {
            List<EquipItem> returnVal = new List<EquipItem>();
            for (int i = 0; i < slotList.Count; i++)
            {
                if (slotList[i].item != null)
                {
                    if (!returnVal.Contains(slotList[i].item))
                    {
                        returnVal.Add(slotList[i].item);
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Same as GetAllItems but keeps only HandItem instances, still counting a two-slot item
        /// once.
        /// </summary>
        public List<HandItem> GetHandItems()
        {
            List<HandItem> returnVal = new List<HandItem>();
            for (int i = 0; i < slotList.Count; i++)
            {
                if (slotList[i].item != null)
                {
                    if(slotList[i].item is HandItem)
                    {
                        if (!returnVal.Contains((HandItem)slotList[i].item))
                        {
                            returnVal.Add((HandItem)slotList[i].item);
                        }
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Ignores entries that are not EquipItem and equips the highest GetEquipValue items first,
        /// each into the empty slots its GetEmptySlotList reports. Items for which that returns
        /// null stay unequipped.
        /// </summary>
        public void AutoEquipInventory(List<BaseItem> items)
        {
            List<EquipItem> eItems = new List<EquipItem>();
            foreach (var item in items)
            {
                if(item is EquipItem)
                {
                    eItems.Add((EquipItem)item);
                }
            }

            eItems = eItems.OrderByDescending(f => f.GetEquipValue()).ToList();
            
            foreach(var item in eItems)
            {
                List<ItemSlotType> slotTypeList = item.GetEmptySlotList(false, this);
                if (slotTypeList != null)
                {
                    SetItem(slotTypeList, item);
                }
            }
        }
    }
}
