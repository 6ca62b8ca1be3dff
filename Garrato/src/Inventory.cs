using System;
using System.Collections.Generic;
using Garrato.Avatar;
using Garrato.Item;
using Garrato.UI;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// The items a character, container or trade list holds, as ordered stacks. Stackable items
    /// of the same data (and stolen flag) share a stack; every other item gets its own.
    /// An inventory takes ownership of an item (sets item.inventory and calls OnAddToInventory)
    /// only when the item is not already held by another inventory, so trade lists can show and
    /// count items that still belong to a character without taking them over.
    /// </summary>
    public class Inventory
    {
        [Serializable]
        public class InventoryState
        {
            public List<ItemStackState> stacks = new List<ItemStackState>();
        }

        /// <summary>
        /// Saved stack: the shared item data (a runtime copy of an asset is saved as its parameter
        /// state), the unit count and one item state per unit, or null when no unit has state.
        /// </summary>
        [Serializable]
        public class ItemStackState
        {
            public ItemData itemData;
            public ParameterizedObjectState itemDataState;
            public int count;
            public List<ItemState> itemStates;
        }

        private readonly List<ItemStack> stacks = new List<ItemStack>();
        private CharacterBase ownerChar;
        private ICharacterAvatarOwner avatarOwner;

        /// <summary>
        /// Sum of the full weight of every unit, refreshed after each change.
        /// </summary>
        public float inventoryWeight;

        /// <summary>
        /// Raised once after any add, remove or load.
        /// </summary>
        public Action OnInventoryChange;
        /// <summary>
        /// Raised once per unit added or removed.
        /// </summary>
        public Action<BaseItem> OnAddItem;
        public Action<BaseItem> OnRemoveItem;

        public Inventory()
        {
        }

        public Inventory(CharacterBase owner)
        {
            SetOwnerCharacter(owner);
        }

        public CharacterBase OwnerChar => ownerChar;

        /// <summary>
        /// Whose avatar shows the items; a character unless set otherwise (e.g. a dead body).
        /// </summary>
        public ICharacterAvatarOwner AvatarOwner => avatarOwner;

        public void SetOwnerCharacter(CharacterBase owner)
        {
            ownerChar = owner;
            avatarOwner = owner;
        }

        public void SetAvatarOwner(ICharacterAvatarOwner owner)
        {
            avatarOwner = owner;
        }

        #region Queries

        public List<ItemStack> Stacks => stacks;

        /// <summary>
        /// Every unit in stack order, a stack of three giving three entries. Saved equipment
        /// refers to items by their index in this list.
        /// </summary>
        public List<BaseItem> Items
        {
            get
            {
                List<BaseItem> items = new List<BaseItem>();
                foreach (ItemStack stack in stacks)
                {
                    items.AddRange(stack.Items);
                }
                return items;
            }
        }

        public List<ItemStack> VisibleStacks
        {
            get
            {
                List<ItemStack> visible = new List<ItemStack>();
                foreach (ItemStack stack in stacks)
                {
                    if (stack.Item != null && stack.Item.IsVisibleInGUI())
                    {
                        visible.Add(stack);
                    }
                }
                return visible;
            }
        }

        public int VisibleStackCount => VisibleStacks.Count;

        public int VisibleItemCount
        {
            get
            {
                int count = 0;
                foreach (ItemStack stack in VisibleStacks)
                {
                    count += stack.Count;
                }
                return count;
            }
        }

        /// <summary>
        /// The stack holding this instance, or else the first stack it would stack with; null if
        /// neither.
        /// </summary>
        public ItemStack GetStack(BaseItem item)
        {
            if (item == null)
            {
                return null;
            }
            foreach (ItemStack stack in stacks)
            {
                if (stack.Contains(item))
                {
                    return stack;
                }
            }
            foreach (ItemStack stack in stacks)
            {
                if (stack.IsStackable(item))
                {
                    return stack;
                }
            }
            return null;
        }

        /// <summary>
        /// The first stack of exactly this data, or else the first stack whose data is a runtime
        /// copy of it.
        /// </summary>
        public ItemStack GetStack(ItemData itemData)
        {
            if (itemData == null)
            {
                return null;
            }
            foreach (ItemStack stack in stacks)
            {
                if (stack.ItemData == itemData)
                {
                    return stack;
                }
            }
            foreach (ItemStack stack in stacks)
            {
                if (stack.ItemData != null && stack.ItemData.HasParentInChain(itemData))
                {
                    return stack;
                }
            }
            return null;
        }

        public T GetFirstItemOfType<T>() where T : BaseItem
        {
            foreach (ItemStack stack in stacks)
            {
                if (stack.Item is T item)
                {
                    return item;
                }
            }
            return null;
        }

        public ItemStack GetFirstStackOfType<T>() where T : ItemData
        {
            foreach (ItemStack stack in stacks)
            {
                if (stack.ItemData is T)
                {
                    return stack;
                }
            }
            return null;
        }

        /// <summary>
        /// Counts units of this data; with passesIfParent, runtime copies of the data count too.
        /// </summary>
        public int GetItemDataCount(ItemData itemData, bool passesIfParent = true)
        {
            int count = 0;
            foreach (ItemStack stack in stacks)
            {
                if (MatchesData(stack, itemData, passesIfParent))
                {
                    count += stack.Count;
                }
            }
            return count;
        }

        public bool ContainsItemData(ItemData itemData, int count = 1, bool passesIfParent = true)
        {
            if (itemData == null)
            {
                return false;
            }
            return GetItemDataCount(itemData, passesIfParent) >= count;
        }

        /// <summary>
        /// True when the stack holding this exact instance has at least count units.
        /// </summary>
        public bool ContainsItemInstance(BaseItem item, int count = 1)
        {
            foreach (ItemStack stack in stacks)
            {
                if (stack.Contains(item))
                {
                    return stack.Count >= count;
                }
            }
            return false;
        }

        /// <summary>
        /// All stacks with a category of null, otherwise the stacks whose item data is in the
        /// category (quest categories collect the quest items instead).
        /// </summary>
        public List<ItemStack> GetStacksInCategory(ItemCategory category)
        {
            List<ItemStack> result = new List<ItemStack>();
            foreach (ItemStack stack in stacks)
            {
                if (stack.Item == null)
                {
                    continue;
                }
                if (category == null || category.Contains(stack.Item))
                {
                    result.Add(stack);
                }
            }
            return result;
        }

        /// <summary>
        /// Reorders the stacks by the column's value; equal values keep their order.
        /// </summary>
        public void Sort(ItemCategory.CategoryColumn column, bool reverse)
        {
            if (column == null)
            {
                return;
            }
            List<ItemStack> sorted = new List<ItemStack>(stacks);
            List<int> order = new List<int>();
            for (int i = 0; i < sorted.Count; i++)
            {
                order.Add(i);
            }
            order.Sort((a, b) =>
            {
                int result = column.Compare(sorted[a].Item, sorted[a].Count, sorted[b].Item, sorted[b].Count);
                if (reverse)
                {
                    result = -result;
                }
                return result != 0 ? result : a.CompareTo(b);
            });
            stacks.Clear();
            foreach (int index in order)
            {
                stacks.Add(sorted[index]);
            }
        }

        #endregion

        #region Adding

        /// <summary>
        /// Adds one unit. Returns false for null, or for a non-stackable instance already held.
        /// mute silences the item's own add feedback. tracked marks a change the caller reports
        /// itself (trades, use, scripted grants); the inventory raises its events either way.
        /// With equipIfFirst an equip item that starts a new stack goes into free slots.
        /// </summary>
        public bool AddItem(BaseItem item, bool mute = false, bool tracked = false, bool equipIfFirst = false)
        {
            return AddItemInternal(item, mute, equipIfFirst, true);
        }

        /// <summary>
        /// Creates count new items of the data and adds them; returns the created items.
        /// sendAIMessages false keeps OnAddItem listeners (graphs, quests) from hearing about them.
        /// itemUIAnim shows the gain in the player's inventory change notice.
        /// giveAutoAssignQuickSlot refills the player's quick slots; equip equips the new items
        /// into free slots.
        /// </summary>
        public List<BaseItem> AddItemData(ItemData itemData, int count = 1, bool mute = false, bool tracked = false,
            bool sendAIMessages = true, bool itemUIAnim = false, bool giveAutoAssignQuickSlot = false, bool equip = false)
        {
            List<BaseItem> added = new List<BaseItem>();
            if (itemData == null || count <= 0)
            {
                return added;
            }

            for (int i = 0; i < count; i++)
            {
                BaseItem item = ItemData.CreateItemInstance(itemData);
                if (item == null)
                {
                    continue;
                }
                if (AddItemInternal(item, mute, equip, sendAIMessages, false))
                {
                    added.Add(item);
                }
            }

            if (added.Count > 0)
            {
                FinishChange();
                if (itemUIAnim && ownerChar != null && ownerChar == PlayerCharacter.instance)
                {
                    MessagingSystem.SendLegacyMessage(new InventoryChangeMessage(itemData, added.Count));
                }
                if (giveAutoAssignQuickSlot && ownerChar is PlayerCharacter player)
                {
                    player.AutoQuickslot();
                }
            }
            return added;
        }

        public List<BaseItem> AddItems(CountedItemDataList items, bool mute = false, bool tracked = false)
        {
            return AddItems(items.list, mute, tracked);
        }

        /// <summary>
        /// Creates and adds the instances of every entry (with their enchantments).
        /// </summary>
        public List<BaseItem> AddItems(List<CountedItemData> items, bool mute = false, bool tracked = false)
        {
            List<BaseItem> added = new List<BaseItem>();
            if (items == null)
            {
                return added;
            }
            foreach (CountedItemData countedItem in items)
            {
                if (countedItem == null)
                {
                    continue;
                }
                foreach (BaseItem item in countedItem.CreateItemInstances())
                {
                    if (AddItemInternal(item, mute, false, true, false))
                    {
                        added.Add(item);
                    }
                }
            }
            if (added.Count > 0)
            {
                FinishChange();
            }
            return added;
        }

        private bool AddItemInternal(BaseItem item, bool mute, bool equipIfFirst, bool notify, bool finish = true)
        {
            if (item == null || item.itemData == null)
            {
                return false;
            }

            bool stackable = item.itemData.stackable.Get();
            ItemStack stack = null;
            foreach (ItemStack existing in stacks)
            {
                if (existing.Contains(item))
                {
                    if (!stackable)
                    {
                        return false;
                    }
                    stack = existing;
                    break;
                }
            }
            if (stack == null && stackable)
            {
                foreach (ItemStack existing in stacks)
                {
                    if (existing.IsStackable(item))
                    {
                        stack = existing;
                        break;
                    }
                }
            }

            bool newStack = stack == null;
            if (newStack)
            {
                stack = new ItemStack();
                stacks.Add(stack);
            }
            stack.Add(item);

            // Take ownership only of free items (or items whose old inventory no longer holds them).
            if (item.inventory == null || (item.inventory != this && !item.inventory.HoldsInstance(item)))
            {
                item.inventory = this;
                item.OnAddToInventory(mute);

                if (equipIfFirst && newStack && ownerChar != null && item is EquipItem equipItem && equipItem.CanEquip())
                {
                    List<ItemSlotType> slots = equipItem.GetEmptySlotList(false, ownerChar.equippedItems);
                    if (slots != null && slots.Count > 0)
                    {
                        ownerChar.EquipItem(slots, equipItem, mute);
                    }
                }
            }

            if (notify)
            {
                OnAddItem?.Invoke(item);
            }
            if (finish)
            {
                FinishChange();
            }
            return true;
        }

        #endregion

        #region Removing

        /// <summary>
        /// Removes up to count units from the stack of this item (this instance first, then from
        /// the end of the stack) and returns the removed units.
        /// </summary>
        public List<BaseItem> RemoveItem(BaseItem item, int count = 1, bool mute = false, bool tracked = false)
        {
            List<BaseItem> removed = new List<BaseItem>();
            ItemStack stack = GetStack(item);
            if (stack == null || count <= 0)
            {
                return removed;
            }

            while (removed.Count < count && stack.Count > 0)
            {
                BaseItem unit;
                if (stack.Remove(item))
                {
                    unit = item;
                }
                else
                {
                    unit = stack.RemoveLast();
                }
                removed.Add(unit);
            }

            AfterRemove(stack, removed, mute);
            return removed;
        }

        /// <summary>
        /// Removes one unit from the end of the item's stack, so the shown (often equipped) unit
        /// stays while others are left. Returns the removed unit, or null.
        /// </summary>
        public BaseItem RemoveItemFromBottomOfStack(BaseItem item, bool mute = false)
        {
            ItemStack stack = GetStack(item);
            if (stack == null || stack.Count == 0)
            {
                return null;
            }
            BaseItem unit = stack.RemoveLast();
            AfterRemove(stack, new List<BaseItem> { unit }, mute);
            return unit;
        }

        /// <summary>
        /// Removes exactly this instance (one unit); false if it is not held.
        /// </summary>
        public bool RemoveSpecificItem(BaseItem item, bool mute = false)
        {
            foreach (ItemStack stack in stacks)
            {
                if (stack.Remove(item))
                {
                    AfterRemove(stack, new List<BaseItem> { item }, mute);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes up to count units of this data (runtime copies of it included), stack by stack.
        /// </summary>
        public List<BaseItem> RemoveItemData(ItemData itemData, int count = 1, bool mute = false, bool tracked = false)
        {
            List<BaseItem> removed = new List<BaseItem>();
            if (itemData == null)
            {
                return removed;
            }
            foreach (ItemStack stack in new List<ItemStack>(stacks))
            {
                if (removed.Count >= count)
                {
                    break;
                }
                if (!MatchesData(stack, itemData, true))
                {
                    continue;
                }
                List<BaseItem> fromStack = new List<BaseItem>();
                while (removed.Count + fromStack.Count < count && stack.Count > 0)
                {
                    fromStack.Add(stack.RemoveLast());
                }
                AfterRemove(stack, fromStack, mute, false);
                removed.AddRange(fromStack);
            }
            if (removed.Count > 0)
            {
                FinishChange();
            }
            return removed;
        }

        public List<BaseItem> RemoveItems(CountedItemDataList items, bool mute = false, bool tracked = false)
        {
            List<BaseItem> removed = new List<BaseItem>();
            if (items.list == null)
            {
                return removed;
            }
            foreach (CountedItemData countedItem in items.list)
            {
                if (countedItem != null)
                {
                    removed.AddRange(RemoveItemData(countedItem.item, countedItem.count, mute, tracked));
                }
            }
            return removed;
        }

        public List<BaseItem> RemoveAllItems(bool mute = true)
        {
            List<BaseItem> removed = new List<BaseItem>();
            foreach (ItemStack stack in new List<ItemStack>(stacks))
            {
                List<BaseItem> fromStack = new List<BaseItem>(stack.Items);
                stack.Items.Clear();
                AfterRemove(stack, fromStack, mute, false);
                removed.AddRange(fromStack);
            }
            FinishChange();
            return removed;
        }

        /// <summary>
        /// Drops an emptied stack, releases units this inventory no longer holds, and raises the
        /// events.
        /// </summary>
        private void AfterRemove(ItemStack stack, List<BaseItem> removed, bool mute, bool finish = true)
        {
            if (stack.Count == 0)
            {
                stacks.Remove(stack);
            }
            foreach (BaseItem unit in removed)
            {
                if (unit.inventory == this && !HoldsInstance(unit))
                {
                    unit.OnRemoveFromInventory(mute);
                    unit.inventory = null;
                }
            }
            foreach (BaseItem unit in removed)
            {
                OnRemoveItem?.Invoke(unit);
            }
            if (finish && removed.Count > 0)
            {
                FinishChange();
            }
        }

        #endregion

        #region Save

        public InventoryState SaveState()
        {
            InventoryState state = new InventoryState();
            foreach (ItemStack stack in stacks)
            {
                BaseItem first = stack.Item;
                if (first == null || first.itemData == null)
                {
                    continue;
                }

                ItemStackState stackState = new ItemStackState();
                stackState.itemData = first.itemData;
                // Runtime copies (spell slates, copied items) keep their own parameters.
                if (!first.itemData.isAsset && first.itemData.parent != null)
                {
                    stackState.itemDataState = first.itemData.Save();
                }
                stackState.count = stack.Count;

                List<ItemState> itemStates = new List<ItemState>();
                bool anyState = false;
                foreach (BaseItem unit in stack.Items)
                {
                    ItemState itemState = unit.SaveState();
                    anyState |= itemState != null;
                    itemStates.Add(itemState);
                }
                stackState.itemStates = anyState ? itemStates : null;
                state.stacks.Add(stackState);
            }
            return state;
        }

        /// <summary>
        /// Replaces the contents with the saved stacks in their saved order, so indices saved by
        /// quick slots and equipment still match. Raises no add events.
        /// </summary>
        public void LoadState(InventoryState state)
        {
            stacks.Clear();
            if (state != null && state.stacks != null)
            {
                foreach (ItemStackState stackState in state.stacks)
                {
                    ItemData itemData = stackState.itemData;
                    if (stackState.itemDataState != null)
                    {
                        ItemData copy = ParameterizedObject.CreateInstanceFromState(stackState.itemDataState) as ItemData;
                        if (copy != null)
                        {
                            itemData = copy;
                        }
                    }
                    if (itemData == null)
                    {
                        Debug.LogWarning("Inventory: skipping a saved stack with missing item data");
                        continue;
                    }

                    ItemStack stack = new ItemStack();
                    for (int i = 0; i < stackState.count; i++)
                    {
                        ItemState itemState = stackState.itemStates != null && i < stackState.itemStates.Count ? stackState.itemStates[i] : null;
                        BaseItem item = ItemData.CreateItemInstance(itemData, itemState);
                        if (item == null)
                        {
                            continue;
                        }
                        item.inventory = this;
                        item.OnAddToInventory(true);
                        stack.Add(item);
                    }
                    if (stack.Count > 0)
                    {
                        stacks.Add(stack);
                    }
                }
            }
            FinishChange();
        }

        #endregion

        /// <summary>
        /// Tears down the items this inventory owns and drops every listener.
        /// </summary>
        public void OnDestroy()
        {
            foreach (ItemStack stack in stacks)
            {
                foreach (BaseItem unit in stack.Items)
                {
                    if (unit != null && unit.inventory == this)
                    {
                        unit.inventory = null;
                        unit.OnDestroy();
                    }
                }
                stack.Items.Clear();
            }
            stacks.Clear();
            inventoryWeight = 0;
            OnInventoryChange = null;
            OnAddItem = null;
            OnRemoveItem = null;
        }

        private bool HoldsInstance(BaseItem item)
        {
            foreach (ItemStack stack in stacks)
            {
                if (stack.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool MatchesData(ItemStack stack, ItemData itemData, bool passesIfParent)
        {
            ItemData stackData = stack.ItemData;
            if (stackData == null || itemData == null)
            {
                return false;
            }
            if (stackData == itemData)
            {
                return true;
            }
            return passesIfParent && stackData.HasParentInChain(itemData);
        }

        private void FinishChange()
        {
            float weight = 0;
            foreach (ItemStack stack in stacks)
            {
                weight += stack.GetWeight();
            }
            inventoryWeight = weight;
            OnInventoryChange?.Invoke();
        }
    }
}
