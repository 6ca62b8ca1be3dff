/*
 * Tracks a character's ten numbered quick-use shortcuts and an unbounded favorites list. Each
 * entry is a QuickSlot that wraps an inventory stack plus a per-slot cooldown. Init must run
 * first: it creates the collections and subscribes to the inventory's removal event, which clears
 * shortcuts whose stack has emptied. AddShortcut and AddFavorite first remove the stack from both
 * lists, so a stack added through them sits in one place only. SaveState and LoadState turn
 * entries into positions in the inventory's stack list and back, so that list must be in the same
 * order when loading.
 */
using System;
using System.Collections.Generic;

namespace Garrato.Item
{
    public class QuickSlotController
    {
        [Serializable]
        public class QuickSlotState
        {
            /// <summary>
            /// Positions in the inventory's stack list, with -1 marking an empty entry.
            /// quickSlotStackIndices always has shortcutCount entries.
            /// </summary>
            public int[] quickSlotStackIndices;
            public int[] favoriteIndices;
        }

        public const int shortcutCount = 10;

        private QuickSlot[] shortcutList;
        private List<QuickSlot> favorites;

        private CharacterBase character;
        /// <summary>
        /// Keyed by ItemData rather than by stack, so every stack of the same item shares one NPC
        /// cooldown. The value is the Time.time of the last use.
        /// </summary>
        private Dictionary<ItemData, float> npcQuickslotTimers;

        /// <summary>
        /// True when this NPC has never cast the item; otherwise true once the full cooldown has
        /// passed since OnNPCQuickCast recorded it. For example, a cast at 10.0 with a cooldown of
        /// 3 allows the next cast from 13.0.
        /// </summary>
        public bool CanNPCQuickCast(BaseItem item)
        {
            IQuickslotItem quickItem = item as IQuickslotItem;
            if(!npcQuickslotTimers.TryGetValue(item.itemData, out float lastTime))
            {
                return true;
            }

            return lastTime + quickItem.GetTotalQuickUseCooldownDuration() <= UnityEngine.Time.time;
        }

        /// <summary>
        /// Overwrites any earlier timestamp, so the cooldown restarts from the latest cast.
        /// </summary>
        public void OnNPCQuickCast(BaseItem item)
        {
            npcQuickslotTimers[item.itemData] = UnityEngine.Time.time;
        }

        /// <summary>
        /// OnChange fires when shortcuts or favorites are added or removed. OnCountChange passes
        /// the index of a shortcut whose stack can stack with a removed item.
        /// </summary>
        public Action OnChange;
        public Action<int> OnCountChange;

        /// <summary>
        /// Must be called before any other member, since the other methods use the collections
        /// created here.
        /// </summary>
        public void Init(CharacterBase character)
        {
            this.character = character;

            this.character.Inventory.OnRemoveItem += OnRemoveItem;

            shortcutList = new QuickSlot[shortcutCount];
            favorites = new List<QuickSlot>();
            npcQuickslotTimers = new Dictionary<ItemData, float>();
        }

        public void CreateState()
        {
            
        }

        /// <summary>
        /// An entry with no slot or a null stack is written as -1. Favorites keep their list order.
        /// A stack no longer in the inventory also gives -1 from IndexOf, and LoadState treats that
        /// as empty too.
        /// </summary>
        public QuickSlotState SaveState()
        {
            int[] shorcutIndices = new int[shortcutCount];
            for(int i = 0; i < shortcutList.Length; i++)
            {
                if(shortcutList[i] != null && shortcutList[i].Stack != null)
                {
                    shorcutIndices[i] = this.character.Inventory.Stacks.IndexOf(shortcutList[i].Stack);
                }
                else
                {
                    shorcutIndices[i] = -1;
                }
            }

            int[] favoriteIndices = new int[favorites.Count];
            for (int i = 0; i < favorites.Count; i++)
            {
                if (favorites[i] != null && favorites[i].Stack != null)
                {
                    favoriteIndices[i] = this.character.Inventory.Stacks.IndexOf(favorites[i].Stack);
                }
                else
                {
                    favoriteIndices[i] = -1;
                }
            }

            return new QuickSlotState()
            {
                favoriteIndices = favoriteIndices,
                quickSlotStackIndices = shorcutIndices,
            };
        }

        /// <summary>
        /// Reads shortcutCount entries from quickSlotStackIndices, so a shorter saved array throws.
        /// A shortcut saved as -1 keeps whatever that slot held before. Favorites are appended
        /// after any existing ones. Fires no OnChange.
        /// </summary>
        public void LoadState(QuickSlotState state)
        {
            for (int i = 0; i < shortcutCount; i++)
            {
                if (state.quickSlotStackIndices[i] != -1)
                {
                    shortcutList[i] = new QuickSlot(this.character.Inventory.Stacks[state.quickSlotStackIndices[i]]);
                }
            }

            for (int i = 0; i < state.favoriteIndices.Length; i++)
            {
                if (state.favoriteIndices[i] != -1)
                {
                    // Add favorites to the end
                    favorites.Add(new QuickSlot(this.character.Inventory.Stacks[state.favoriteIndices[i]]));
                }
            }
        }

        /// <summary>
        /// Runs on every inventory removal. A shortcut whose stack no longer holds an item is
        /// cleared, and OnChange fires once after the loop. A shortcut still holding something
        /// stackable with the removed item gets OnCountChange with its index so its count can
        /// refresh.
        /// </summary>
        private void OnRemoveItem(BaseItem item)
        {
            bool changed = false;

            for(int i = 0; i < shortcutList.Length; i++)
            {
                if(shortcutList[i] != null)
                {
                    // Item gone
                    if (shortcutList[i].Stack?.Item == null)
                    {

                        shortcutList[i] = null;
                        changed = true;
                    }
                    // Same item type
                    else if(shortcutList[i].Stack.IsStackable(item))
                    {
                        OnCountChange?.Invoke(i);
                    }
                }
            }

            if(changed)
            {
                OnChange?.Invoke();
            }
        }

        /// <summary>
        /// Counts each shortcut's cooldown down by the frame time and clamps it at zero. Favorites
        /// have no cooldown ticking here.
        /// </summary>
        public void Update()
        {
            foreach(QuickSlot slot in shortcutList)
            {
                if (slot == null)
                    continue;
                
                if(slot.QuickUseCooldown > 0)
                {
                    slot.QuickUseCooldown -= UnityEngine.Time.deltaTime;
                    if(slot.QuickUseCooldown < 0)
                        slot.QuickUseCooldown = 0;
                }
            }
        }

        /// <summary>
        /// Any failed check returns false with no side effects. The cooldown is set only after
        /// TriggerQuickUse succeeds, and the player is notified of the selection last.
        /// </summary>
        public bool QuickUseShortcut(int index)
        {
            QuickSlot slot = GetShortcut(index);
            if(slot == null)
                return false;

            if(slot.Stack.Item == null)
                return false;

            if (slot.QuickUseCooldown > 0.0f)
                return false;

            IQuickslotItem quickItem = slot.Stack.Item as IQuickslotItem;
            if (quickItem == null)
                return false;

            // Stops the player from quick using when they have a mounted spell, shield, etc.
            if (character.isAiming
                || character.IsOverriding
                || character.IsResting)
            {
                return false;
            }

            // Stops the player from quick using items which can't be used via dual wielding until unequipped 
            HandItem handItem = quickItem as HandItem;
            if (handItem != null && handItem.equipped) 
                return false;

            if (quickItem.TriggerQuickUse() == false)
                return false;

            // Starts the full cooldown, which Update then ticks down. QuickUseCooldownPercentage
            // divides by the same duration, so the fraction runs from 1 to 0.
            slot.QuickUseCooldown = quickItem.GetTotalQuickUseCooldownDuration();
            
            if(character is PlayerCharacter playerChar && playerChar != null)
                playerChar.TriggerQuickslotSelect(index);

            return true;
        }

        /// <summary>
        /// Unlike QuickUseShortcut, checks no cooldown or character state, and returns true
        /// whenever the item is a quick-slot item.
        /// </summary>
        public bool SelectSlot(QuickSlot slot)
        {
            if (slot == null)
                return false;

            if (slot.Stack.Item == null)
                return false;

            IQuickslotItem quickItem = slot.Stack.Item as IQuickslotItem;
            if (quickItem == null)
                return false;

            quickItem.TriggerQuickSelection();

            return true;
        }

        /// <summary>
        /// An out-of-range index yields null instead of throwing, and QuickUseShortcut relies on
        /// that.
        /// </summary>
        public QuickSlot GetShortcut(int index)
        {
            if (index < 0 || index >= this.shortcutList.Length)
                return null;

            return shortcutList[index];
        }

        public QuickSlot GetShortcut(ItemStack stack)
        {
            foreach(QuickSlot slot in shortcutList)
            {
                if (slot == null)
                    continue;

                if(slot.Stack == stack)
                    return slot;
            }

            return null;
        }

        /// <summary>
        /// Gives the position in the ten-entry array with empty slots counted, so the result can be
        /// passed to GetShortcut or RemoveShortcut. Returns -1 when the stack is not found.
        /// </summary>
        public int GetShortcutIndex(ItemStack stack)
        {
            int index = 0;
            foreach (QuickSlot slot in shortcutList)
            {
                if (slot != null && slot.Stack == stack)
                    return index;

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Unlike GetShortcut, indexes the array directly, so an index outside 0..9 throws.
        /// </summary>
        public bool ContainsShortcut(int index)
        {
            return (shortcutList[index] != null);
        }

        public bool ContainsShortcut(ItemStack stack)
        {
            foreach (QuickSlot slot in shortcutList)
            {
                if (slot == null)
                    continue;

                if (slot.Stack == stack)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Rejects stacks whose item is not a quick-slot item. A stack that is already a shortcut
        /// is cleared from its old index first. Any slot already at the target index is overwritten
        /// with no separate notice.
        /// </summary>
        public bool AddShortcut(int index, QuickSlot slot)
        {
            if (index < 0 || index >= this.shortcutList.Length)
                return false;

            if (slot.Stack.Item is IQuickslotItem == false)
                return false;

            if (ContainsShortcut(slot.Stack))
                RemoveShortcut(GetShortcutIndex(slot.Stack));

            if(ContainsFavorite(slot.Stack))
                RemoveFavorite(slot.Stack);

            shortcutList[index] = slot;
            OnChange?.Invoke();
            return true;
        }

        public bool RemoveShortcut(int index)
        {
            if (index < 0 || index >= this.shortcutList.Length)
                return false;

            if (shortcutList[index] == null)
                return false;

            shortcutList[index] = null;
            OnChange?.Invoke();
            return true;
        }

        public bool ContainsFavorite(ItemStack stack)
        {
            foreach(QuickSlot slot in favorites)
            {
                if (slot == null)
                    continue;

                if(slot.Stack == stack)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Has no size limit and no item-type check, unlike AddShortcut. Re-adding a stack moves it
        /// to the end of the list.
        /// </summary>
        public bool AddFavorite(QuickSlot slot)
        {
            if (ContainsShortcut(slot.Stack))
                RemoveShortcut(GetShortcutIndex(slot.Stack));

            if (ContainsFavorite(slot.Stack))
                RemoveFavorite(slot.Stack);

            favorites.Add(slot);

            OnChange?.Invoke();
            return true;
        }
        
        /// <summary>
        /// Membership is checked by stack, but List.Remove removes this exact QuickSlot instance.
        /// Unlike the stack overload, fires no OnChange.
        /// </summary>
        public bool RemoveFavorite(QuickSlot slot)
        {
            if(ContainsFavorite(slot.Stack) == false)
                return false;

            favorites.Remove(slot);

            return true;
        }

        /// <summary>
        /// Removes only the first favorite holding the stack and fires OnChange when it does.
        /// </summary>
        public bool RemoveFavorite(ItemStack stack)
        {
            for(int i = 0 ; i < favorites.Count; i++)
            {
                if (favorites[i].Stack == stack)
                {
                    favorites.RemoveAt(i);
                    OnChange?.Invoke();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both getters return copies, so callers cannot change the controller's lists. The
        /// shortcut copy always has ten entries, nulls included.
        /// </summary>
        public List<QuickSlot> GetShortcuts()
        {
            List<QuickSlot> adjustedList = new List<QuickSlot>(shortcutList);
            return adjustedList;
        }

        public List<QuickSlot> GetFavorites()
        {
            List<QuickSlot> adjustedList = new List<QuickSlot>(favorites);
            return adjustedList;
        }
    }

    /// <summary>
    /// Pairs a stack with a quick-use cooldown in seconds. The stack is set once, in the
    /// constructor.
    /// </summary>
    public class QuickSlot
    {
        public ItemStack Stack { get; private set; }

        public float QuickUseCooldown { get; set; } = 0.0f;

        /// <summary>
        /// Fraction of the cooldown still remaining: 1.5 left of a 3 s cooldown gives 0.5. Returns
        /// 0 for items that are not quick-slot items.
        /// </summary>
        public float QuickUseCooldownPercentage
        {
            get
            {
                if (Stack.Item is IQuickslotItem == false)
                    return 0.0f;

                return QuickUseCooldown / (Stack.Item as IQuickslotItem).GetTotalQuickUseCooldownDuration();
            }
        }

        public QuickSlot(ItemStack stack)
        {
            this.Stack = stack;
        }
    }
}
