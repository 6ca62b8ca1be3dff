/*
 * Gives an inventory item equip behaviour and a list of enchantments. Each enchantment is stored
 * as a serializable EnchantmentState in enchantmentStates. CreateState builds the list from the
 * item data, LoadState restores it and SaveState writes it back. While the item is equipped, each
 * state also has a live EnchantmentInstance at the same index in enchantmentInstances; OnEquip
 * builds these and OnUnEquip tears them down. Equip and UnEquip go through the owning character,
 * and GetEmptySlotList picks the slots to fill. The same states drive the item's name, money
 * value, tooltips, glow colour and stacking, each scaled by the data's enchantment level times a
 * skill modifier taken from the holder's stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static CharacterBase;
using static Garrato.UI.InputPanelContext;
using Garrato.UI;

namespace Garrato.Item
{
    public class EquipItem : BaseItem, IStatusEffectTooltipItem, ISimpleIconTooltipItem
    {
        /// <summary>
        /// Slots this item occupies; Equip, UnEquip and OnRemoveFromInventory pass this list to
        /// Character.UnequipItem.
        /// </summary>
        [NonSerialized] public List<ItemSlotType> filledSlots;
        /// <summary>
        /// Equip sets this before calling Character.EquipItem, and UnEquip and OnAddToInventory
        /// clear it. AddEnchantment and RemoveEnchantment read it to decide whether to touch the
        /// live instances as well as the saved states.
        /// </summary>
        [NonSerialized] public bool equipped;

        /// <summary>
        /// Saved enchantment records. Their order matters: it sets the name-modifier order and the
        /// stacking comparison, and it must match enchantmentInstances index for index.
        /// </summary>
        protected List<EnchantmentState> enchantmentStates;
        private AttachedCharacterMesh additionalBodyMesh;
        /// <summary>
        /// Live enchantments, filled only while equipped. Entry i belongs to enchantmentStates[i],
        /// and RemoveEnchantment relies on this when it removes both at the same index.
        /// </summary>
        protected List<EnchantmentInstance> enchantmentInstances;

        [NonSerialized] public Action<IDamagable, DamageContext> OnDamageTarget;

        /// <summary>
        /// Typed view of m_itemData that yields null when the stored data is not EquipItemData.
        /// Most members below dereference it without checking.
        /// </summary>
        public EquipItemData itemData
        {
            get { return m_itemData as EquipItemData;  }
            set { m_itemData = value; }
        }

        /// <summary>
        /// A null id means the item has no governing attribute or skill, and
        /// GetEnchantmentLevelSkillModifier then skips that factor.
        /// </summary>
        public virtual string ItemAttributeId { get { return null; } }
        public virtual string ItemStatId { get { return null; } }

        public virtual void CalculateStats()
        {

        }

        /// <summary>
        /// A null id means there is no stat requirement, so PassesMinimumStat passes.
        /// </summary>
        public virtual (string id, int amount) GetMinimumStat()
        {
            return (null, 0);
        }

        [Serializable]
        public class EnchantmentState
        {
            public EnchantmentData data;
            public float level;
            public float visualLevel;
            public bool isHidden;
            public bool isNoSave;

            public EnchantmentState()
            {

            }

            /// <summary>
            /// Enchantments taken from the item data start visible at level 1, and isNoSave keeps
            /// its default of false.
            /// </summary>
            public EnchantmentState(LeveledEnchantmentData leveledEnchantmentData)
            {
                data = leveledEnchantmentData.enchantment;
                level = 1;
                visualLevel = 1;
                isHidden = false;
            }

            /// <summary>
            /// Takes a snapshot of a live instance, copying its level, visual level and flags.
            /// </summary>
            public EnchantmentState(EnchantmentInstance instance)
            {
                data = instance.EnchantmentData;
                level = instance.Level;
                visualLevel = instance.VisualLevel;
                isHidden = instance.IsHidden;
                isNoSave = instance.IsNoSave;
            }

            /// <summary>
            /// Scales both level and visualLevel by the item's effective enchantment level. For
            /// example, level 2 on an item whose GetEnchantmentLevel is 1.5 gives an instance at
            /// level 3. Returns null when the item or the data is missing. isNoSave is not copied
            /// onto the instance.
            /// </summary>
            public EnchantmentInstance BuildInstance(EquipItem item)
            {
                if (item == null || data == null)
                {
                    return null;
                }

                EnchantmentInstance enchantInstance = data.CreateEnchantmentInstance(item, level * item.GetEnchantmentLevel(), visualLevel * item.GetEnchantmentLevel());
                enchantInstance.IsHidden = isHidden;

                return enchantInstance;
            }
        }

        /// <summary>
        /// Replaces any existing states with fresh ones from the data's default enchantment list.
        /// </summary>
        public override void CreateState()
        {
            enchantmentStates = new List<EnchantmentState>();
            foreach (LeveledEnchantmentData leveledEnchantment in itemData.enchantments.Get())
            {
                enchantmentStates.Add(new EnchantmentState(leveledEnchantment));
            }
        }

        public class EquipItemState : ItemState
        {
            public List<EnchantmentState> enchantments;
            [Sirenix.Serialization.OdinSerialize] public Dictionary<string, float> stats = new Dictionary<string, float>();
        }

        /// <summary>
        /// A null state, a state that is not an EquipItemState, or one with no enchantments all
        /// give an empty list, so later loops never see null. Entries are added by reference, not
        /// copied.
        /// </summary>
        public override void LoadState(ItemState state)
        {
            EquipItemState equipState = state as EquipItemState;
            enchantmentStates = new List<EnchantmentState>();
            if (equipState != null && equipState.enchantments != null)
            {
                foreach (EnchantmentState enchantment in equipState.enchantments)
                {
                    enchantmentStates.Add(enchantment);
                }
            }
        }

        public override ItemState SaveState()
        {
            // Returns null when there is nothing to persist: no enchantments and not stolen.
            if (enchantmentStates.Count == 0 && !isStolen)
            {
                return null;
            }
            EquipItemState state = new EquipItemState();
            state.isStolen = isStolen;
            // If every enchantment is marked noSave, the saved list is empty rather than null.
            if (enchantmentStates.Count > 0)
            {
                state.enchantments = new List<EnchantmentState>();
                foreach (EnchantmentState instance in enchantmentStates)
                {
                    if (!instance.isNoSave)
                    {
                        state.enchantments.Add(instance);
                    }
                }
            }
            return state;
        }

        public override List<InputPanelOption> GetInputs()
        {
            List<InputPanelOption> inputs = new List<InputPanelOption>();
            // The primary button toggles, which matches Equip unequipping an item that is already
            // equipped.
            inputs.Add(new InputPanelOption { keyId = "mousePrimary", text = equipped ? "Unequip" : "Equip" });

            // Quickslot and favourite options appear only for quickslot items held by the player,
            // looked up through the inventory stack that holds this item.
            if (this is IQuickslotItem)
            {
                if (Character == PlayerCharacter.instance)
                {
                    ItemStack stack = PlayerCharacter.instance.Inventory.GetStack(this);
                    QuickSlotController quickslotController = PlayerCharacter.instance.QuickSlotController;
                    bool isInShortcut = quickslotController.ContainsShortcut(stack);
                    bool isFavorite = quickslotController.ContainsFavorite(stack);

                    if (isInShortcut)
                    {
                        // The key carries the shortcut index, for example "quickslot2", so the
                        // prompt maps to the slot the stack occupies.
                        inputs.Add(new InputPanelOption { keyId = $"quickslot{quickslotController.GetShortcutIndex(stack)}", text = "Unquickslot" });
                    }
                    else
                    {
                        inputs.Add(new InputPanelOption { keyId = "quickslot", text = "Quickslot" });
                    }

                    inputs.Add(new InputPanelOption { keyId = "favoriteMenu", text = isFavorite ? "Unfavorite" : "Favorite" });
                }
            }

            return inputs;
        }

        /// <summary>
        /// Base value from the data plus GetEnchantmentValue.
        /// </summary>
        public override int GetFullItemMoneyValue()
        {
            return itemData.moneyValue.Get() + GetEnchantmentValue();
        }


        /// <summary>
        /// With no argument, checks the item's own holder, and an unheld item or one held by an NPC
        /// always passes. An explicitly passed character, NPCs included, is always checked: the
        /// stat's value must be at least the required amount.
        /// </summary>
        public bool PassesMinimumStat(CharacterBase character = null)
        {
            if (character == null)
            {
                character = this.Character;
                if (character == null || character is NonPlayerCharacter)
                {
                    return true;
                }
            }

            (string id, int value) result = GetMinimumStat();
            if (result.id == null)
            {
                return true;
            }

            return character.Stats.GetStat(result.id).Value >= result.value;
        }

        /// <summary>
        /// Rebuilds the live list with one instance per state, in the same order, and calls OnEquip
        /// on each for the current Character.
        /// </summary>
        private void CreateEnchantmentInstances()
        {
            enchantmentInstances = new List<EnchantmentInstance>();
            foreach (EnchantmentState enchantmentState in enchantmentStates)
            {
                EnchantmentInstance enchantInstance = enchantmentState.BuildInstance(this);
                enchantmentInstances.Add(enchantInstance);
                enchantInstance.OnEquip(Character);
            }
        }

        private void RemoveEnchantmentInstances()
        {
            // Null means instances were never built; otherwise the list is cleared but keeps its
            // object.
            if (enchantmentInstances == null)
            {
                return;
            }
            foreach (EnchantmentInstance instance in enchantmentInstances)
            {
                instance.OnUnEquip();
            }
            enchantmentInstances.Clear();
        }

        /// <summary>
        /// For each enchantment, the effective level (state level × GetEnchantmentLevel) is
        /// truncated to an int and used to look up enchantmentMoneyCost. That result is multiplied
        /// by the enchantment's moneyValue and the item's cost multiplier, then rounded per
        /// enchantment. For example, level 1 × 2.7 gives index 2; a table value of 1.5, moneyValue
        /// 100 and multiplier 1 give 150.
        /// </summary>
        protected int GetEnchantmentValue()
        {
            int value = 0;
            foreach (EnchantmentState enchantmentState in enchantmentStates)
            {
                RPGBalanceSheet balanceSheet = RPGBalanceSheet.Instance;
                float eval = enchantmentState.level * GetEnchantmentLevel();
                float cost = enchantmentState.data.moneyValue;
                float multiValue = balanceSheet.enchantmentMoneyCost.GetFloat((int)eval) * cost;
                float multi = itemData.enchantmentCostMultiplier.Get();
                value += Mathf.RoundToInt(multiValue * multi);
            }
            return value;
        }

        /// <summary>
        /// True when any visible enchantment asks for a colour tint; pickups, collect meshes and
        /// hand meshes use this to decide whether to add EnchantedItemVisual.
        /// </summary>
        public bool ShowEnchantmentVisual()
        {
            foreach (EnchantmentState enchantState in enchantmentStates)
            {
                if (!enchantState.isHidden && enchantState.data.showEnchantmentColor)
                {
                    return true;
                }
            }

            return false;
        }

        public bool ShowEnchantmentMesh()
        {
            foreach (EnchantmentState enchantState in enchantmentStates)
            {
                if (!enchantState.isHidden && enchantState.data.enableEnchantmentMesh)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks one tint from the visible, colour-showing enchantments. The first one found always
        /// sets the colour. After that, a custom colour replaces the current pick only when its
        /// importance is strictly higher, so the earlier one wins a tie. A plain enchantment
        /// restores the default colour only when the current pick has negative importance. For
        /// example, custom colours at importance 3 and then 5 give the importance-5 colour. With
        /// none found, the default master-data colour is returned.
        /// </summary>
        public Color GetEnchantmentColor()
        {
            bool foundEnchantColor = false;
            int foundImportance = 0;
            Color color = GarratoMasterData.Instance.enchantmentItemColor;
            foreach (EnchantmentState enchantState in enchantmentStates)
            {
                if (!enchantState.isHidden && enchantState.data.showEnchantmentColor)
                {
                    if (enchantState.data.enableCustomEnchantmentColor)
                    {
                        if (!foundEnchantColor || foundImportance < enchantState.data.customEnchantmentColorImportance)
                        {
                            foundEnchantColor = true;
                            foundImportance = enchantState.data.customEnchantmentColorImportance;
                            color = enchantState.data.customEnchantmentColor;
                        }
                    }
                    else if (!foundEnchantColor || foundImportance < 0)
                    {
                        foundEnchantColor = true;
                        foundImportance = 0;
                        color = GarratoMasterData.Instance.enchantmentItemColor;
                    }
                }
            }

            return color;
        }

        /// <summary>
        /// Data level times the holder's skill modifier; for example, 2 × 1.25 = 2.5.
        /// </summary>
        public float GetEnchantmentLevel()
        {
            return itemData.enchantmentLevel.Get() * GetEnchantmentLevelSkillModifier();

        }

        /// <summary>
        /// Uses the holder, or the player when the item is unheld, and returns 1 for an NPC. Each
        /// present stat contributes a factor of add + value × mult. The skill factor is skipped
        /// when both ids are equal, so one stat never counts twice. For example, with add 0.5 and
        /// mult 0.01, attribute 30 gives 0.8, and skill 60 gives 1.1, for 0.88 in total. A stat
        /// whose value is exactly -1 is treated as absent.
        /// </summary>
        public float GetEnchantmentLevelSkillModifier()
        {
            CharacterBase skillsChar = Character != null ? Character : PlayerCharacter.instance;
            if (skillsChar is NonPlayerCharacter)
            {
                return 1f;
            }
            float attributeStatValue = ItemAttributeId != null ? skillsChar.Stats.attributes.stats[ItemAttributeId].Value : -1;
            float itemStatValue = ItemStatId != null ? skillsChar.Stats.skills.stats[ItemStatId].Value : -1;

            float multiplier = 1;
            if (attributeStatValue != -1)
            {
                multiplier *= RPGBalanceSheet.Instance.itemEnchantmentAttributeAdd + (attributeStatValue * RPGBalanceSheet.Instance.itemEnchantmentAttributeMult);
            }
            if (itemStatValue != -1 && ItemAttributeId != ItemStatId)
            {
                multiplier *= RPGBalanceSheet.Instance.itemEnchantmentSkillAdd + (itemStatValue * RPGBalanceSheet.Instance.itemEnchantmentSkillMult);
            }
              
            return multiplier;
        }

        /// <summary>
        /// Unsupported enchantments are logged and rejected with null. A saved enchantment first
        /// removes any existing state with the same data, so it replaces it. A noSave enchantment
        /// is appended even when a matching one already exists. level also becomes visualLevel.
        /// </summary>
        public virtual EnchantmentState AddEnchantment(EnchantmentData enchantment, float level, bool hidden = false, bool noSave = false)
        {
            if (!enchantment.SupportsItem(this))
            {
                Debug.LogError("Enchantment " + enchantment.name + " does not support item " + itemData.itemName.Get());
                return null;
            }

            if (!noSave)
            {
                RemoveEnchantment(enchantment);
            }

            EnchantmentState state = new EnchantmentState
            {
                data = enchantment,
                level = level,
                visualLevel = level,
                isHidden = hidden,
                isNoSave = noSave,
            };
            enchantmentStates.Add(state);

            if (equipped)
            {
                // The live instance's visual level is scaled by the data's enchantment level only,
                // without the skill modifier that BuildInstance applies.
                EnchantmentInstance instance = enchantment.CreateEnchantmentInstance(this, GetEnchantmentLevel() * level, itemData.enchantmentLevel.Get() * level);
                instance.IsHidden = hidden;
                instance.IsNoSave = noSave;
                instance.OnEquip(Character);
                // The instance is appended at the same time as its state, which keeps both lists
                // aligned by index.
                enchantmentInstances.Add(instance);
            }

            return state;
        }

        /// <summary>
        /// Matches by enchantment data and removes only the first matching state, along with its
        /// live instance at the same index while equipped.
        /// </summary>
        public virtual bool RemoveEnchantment(EnchantmentInstance enchantment)
        {
            for (int i = 0; i < enchantmentStates.Count; i++)
            {
                if (enchantmentStates[i].data == enchantment.EnchantmentData)
                {
                    if (equipped)
                    {
                        enchantmentInstances[i].OnUnEquip();
                        enchantmentInstances.RemoveAt(i);
                    }
                    enchantmentStates.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as the overload above, but matches the data directly.
        /// </summary>
        public virtual bool RemoveEnchantment(EnchantmentData enchantment)
        {
            for (int i = 0; i < enchantmentStates.Count; i++)
            {
                if (enchantmentStates[i].data == enchantment)
                {
                    if (equipped)
                    {
                        enchantmentInstances[i].OnUnEquip();
                        enchantmentInstances.RemoveAt(i);
                    }
                    enchantmentStates.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the item's own list, not a copy.
        /// </summary>
        public List<EnchantmentState> GetEnchantments()
        {
            return enchantmentStates;
        }

        /// <summary>
        /// First state with matching data, or null.
        /// </summary>
        public virtual EnchantmentState GetEnchantment(EnchantmentData enchantment)
        {
            for (int i = 0; i < enchantmentStates.Count; i++)
            {
                if (enchantmentStates[i].data == enchantment)
                {
                    return enchantmentStates[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Each modifier is a format string in which {0} is the current name, applied in list order
        /// so later modifiers wrap earlier ones. For example, "Sword" with "{0} of Frost" and then
        /// "Sharp {0}" becomes "Sharp Sword of Frost". Returns an empty string when there is no
        /// data.
        /// </summary>
        public override string GetFullItemName()
        {
            if (itemData == null)
            {
                return "";
            }
            string name = itemData.itemName.Get();
            if (!itemData.disableEnchantmentNaming.Get())
            {
                foreach (EnchantmentState enchantmentState in enchantmentStates)
                {
                    if (!string.IsNullOrEmpty(enchantmentState.data.itemNameModifier))
                    {
                        name = string.Format(enchantmentState.data.itemNameModifier, name);
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Collects tooltips at each enchantment's effective level. Keys must be distinct across
        /// enchantments, since Dictionary.Add throws on a repeated key.
        /// </summary>
        Dictionary<LeveledStatusEffect, string> IStatusEffectTooltipItem.GetStatusEffectTooltips() 
        {
            Dictionary<LeveledStatusEffect, string> tooltips = new Dictionary<LeveledStatusEffect, string>();
            foreach (EnchantmentState enchantmentState in enchantmentStates)
            {
                foreach (var kvp in enchantmentState.data.GetStatusEffectTooltips(enchantmentState.level * GetEnchantmentLevel()))
                {
                    tooltips.Add(kvp.Key, kvp.Value);
                }
            }
            return tooltips;
        }

        /// <summary>
        /// Only enchantments with an icon appear here; those without one are written as text by
        /// GetTooltipDescription instead.
        /// </summary>
        List<(Sprite, Color, string)> ISimpleIconTooltipItem.GetSimpleIconTooltips()
        {
            List<(Sprite, Color, string)> list = new List<(Sprite, Color, string)>();
            foreach (EnchantmentState enchantmentState in enchantmentStates)
            {
                if (enchantmentState.data.enchantmentIcon != null)
                {
                    list.Add((enchantmentState.data.enchantmentIcon, enchantmentState.data.enchantmentIconColor, enchantmentState.data.GetTooltip(enchantmentState.level * GetEnchantmentLevel())));
                }
            }
            return list;
        }

        /// <summary>
        /// Base text, a newline, then one line per icon-less enchantment. Trimming newlines removes
        /// the leading break left when the base text is empty, and the final trailing one.
        /// </summary>
        public override string GetTooltipDescription()
        {
            string desc = base.GetTooltipDescription();
            if (!string.IsNullOrEmpty(desc))
            {
                desc += "\n";
            }
            foreach (EnchantmentState enchantmentState in enchantmentStates)
            {
                if (enchantmentState.data.enchantmentIcon == null)
                {
                    desc += enchantmentState.data.GetTooltip(enchantmentState.level * GetEnchantmentLevel()) + "\n";
                }
            }
            desc = desc.Trim('\n');
            return desc;
        }

        public override void OnPickupCreate(GameObject pickup)
        {
            base.OnPickupCreate(pickup);
            if (ShowEnchantmentVisual())
            {
                pickup.AddComponent<EnchantedItemVisual>().SetEnchantedColor(GetEnchantmentColor());
            }
        }

        public virtual float GetEquipValue()
        {
            return 1f;
        }

        /// <summary>
        /// Base selection runs only when the item can be equipped, and the result is Equip's.
        /// </summary>
        public override bool OnInventorySelect(int mouse)
        {
            if (CanEquip())
            {
                base.OnInventorySelect(mouse);
                return Equip();
            }
            return false;
        }

        public override bool OnInventoryUnselect(int mouse)
        {
            return UnEquip();
        }

        /// <summary>
        /// Returns the slots to fill, or null when the item has no allowed slots, there is no slot
        /// container, or the slots are blocked. With force set, occupants may be evicted through
        /// the holder.
        /// </summary>
        public virtual List<ItemSlotType> GetEmptySlotList(bool force = false, CharacterEquippedSlots customEquipSlots = null)
        {
            List<ItemSlotType> allowedSlotTypes = GetSlots();
            if (allowedSlotTypes.Count == 0)
            {
                return null;
            }

            var equipSlots = customEquipSlots ?? CharacterAvatar?.EquippedSlots;
            if (equipSlots == null)
            {
                return null;
            }

            // Multi-slot items need every allowed slot. With force and a holder, each occupied
            // slot is unequipped through the character. Without force, or without a holder, any
            // occupied slot makes the method return null.
            if (UseMultipleSlots())
            {
                bool foundAllSlots = true;

                for (int i = 0; i < allowedSlotTypes.Count; i++)
                {
                    if (equipSlots.GetSlot(allowedSlotTypes[i]).item != null)
                    {
                        if (force && Character != null)
                        {
                            Character.UnequipItem(allowedSlotTypes[i], true);
                        }
                        else
                        {
                            foundAllSlots = false;
                            break;
                        }
                    }
                }

                if (foundAllSlots)
                {
                    return allowedSlotTypes;
                }
            }
            else
            {
                // Single-slot items take the first empty allowed slot. Otherwise, force evicts
                // whatever is in the first allowed slot, through the holder if there is one, and
                // returns that slot.
                for (int i = 0; i < allowedSlotTypes.Count; i++)
                {
                    if (equipSlots.GetSlot(allowedSlotTypes[i]).item == null)
                    {
                        return new List<ItemSlotType> { allowedSlotTypes[i] };
                    }
                }

                if (force)
                {
                    if (Character != null)
                    {
                        Character.UnequipItem(allowedSlotTypes[0], false);
                    }

                    return new List<ItemSlotType> { allowedSlotTypes[0] };
                }
            }

            return null;
        }

        /// <summary>
        /// Same rules as the overload above, but eviction calls RemoveItem on the given container
        /// directly, with no character involved.
        /// </summary>
        public virtual List<ItemSlotType> GetEmptySlotList(CharacterEquippedSlots slots, bool force = false)
        {
            List<ItemSlotType> allowedSlotTypes = GetSlots();
            if (allowedSlotTypes.Count == 0)
            {
                return null;
            }
            if (UseMultipleSlots())
            {
                bool foundAllSlots = true;

                for (int i = 0; i < allowedSlotTypes.Count; i++)
                {
                    if (slots.GetSlot(allowedSlotTypes[i]).item != null)
                    {
                        if (force)
                        {
                            slots.RemoveItem(allowedSlotTypes[i]);
                        }
                        else
                        {
                            foundAllSlots = false;
                            break;
                        }
                    }
                }

                if (foundAllSlots)
                {
                    return allowedSlotTypes;
                }
            }
            else
            {
                for (int i = 0; i < allowedSlotTypes.Count; i++)
                {
                    if (slots.GetSlot(allowedSlotTypes[i]).item == null)
                    {
                        return new List<ItemSlotType> { allowedSlotTypes[i] };
                    }
                }

                if (force)
                {
                    slots.RemoveItem(allowedSlotTypes[0]);
                    return new List<ItemSlotType> { allowedSlotTypes[0] };
                }
            }

            return null;
        }

        /// <summary>
        /// Toggles: an equipped item unequips through its holder. It returns true in every branch,
        /// including when no slot was found and nothing changed. The flag is set before
        /// Character.EquipItem runs.
        /// </summary>
        public bool Equip(bool mute = false)
        {
            if (equipped)
            {
                Character.UnequipItem(filledSlots, false);
                return true;
            }
            else
            {
                var list = GetEmptySlotList(true);
                if (list != null)
                {
                    equipped = true;
                    Character.EquipItem(list, this, mute);
                    return true;
                }
            }
            return true;
        }


        /// <summary>
        /// With a holder, an equipped item is unequipped through the character. Otherwise OnUnEquip
        /// is called directly so the live enchantments are still torn down. Always clears the flag
        /// and returns true.
        /// </summary>
        public bool UnEquip(bool mute = false)
        {
            if (equipped && Character != null)
            {
                Character.UnequipItem(filledSlots, mute);
            }
            else
            {
                OnUnEquip(mute);
            }

            equipped = false;

            return true;
        }

        /// <summary>
        /// Builds the live enchantments first. Unless muted, plays the data's sound list, or the
        /// default equip sound when that list is empty. An extra body object, if present, is
        /// instantiated hidden in first person and hooked onto the avatar by the hook enum's name.
        /// </summary>
        public virtual void OnEquip(bool mute)
        {
            CreateEnchantmentInstances();
            if (!mute)
            {
                if (itemData.onEquipSound.Get().Count > 0)
                {
                    Character.PlaySound(itemData.onEquipSound.Get(), 1f, true, MixerGroup.sfx);
                }
                else
                {
                    Character.PlaySound(GarratoMasterData.Instance.worldData.defaultAssets.onItemEquip, 1f, true, MixerGroup.sfx);
                }
            }
            if (itemData.additionalBodyObject.Get() != null)
            {
                additionalBodyMesh = new AttachedCharacterMesh();
                additionalBodyMesh.enableInFirstPerson = false;
                additionalBodyMesh.item = this;
                additionalBodyMesh.GameObject = GameObject.Instantiate(itemData.additionalBodyObject.Get());
                Character.AddAvatarObject(additionalBodyMesh, itemData.additionalBodyHook.Get().ToString());
            }
        }

        /// <summary>
        /// The extra body mesh is removed only while a Character is present.
        /// </summary>
        public virtual void OnUnEquip(bool mute)
        {
            RemoveEnchantmentInstances();
            if (!mute)
            {
                if (itemData.onEquipSound.Get().Count > 0)
                {
                    Character.PlaySound(itemData.onEquipSound.Get(), 1f, true, MixerGroup.sfx);
                }
                else
                {
                    Character.PlaySound(GarratoMasterData.Instance.worldData.defaultAssets.onItemEquip, 1f, true, MixerGroup.sfx);
                }
            }
            if (additionalBodyMesh != null && Character != null)
            {
                Character.RemoveAvatarObject(additionalBodyMesh, true);
            }
        }

        public override bool CanEquip()
        {
            return true;
        }

        /// <summary>
        /// Items entering an inventory always start unequipped.
        /// </summary>
        public override void OnAddToInventory(bool mute = false)
        {
            base.OnAddToInventory(mute);
            equipped = false;
        }
        /// <summary>
        /// Two items stack only when they hold the same number of enchantments with matching data,
        /// level and hidden flag, position by position, and then pass the base check. visualLevel
        /// and isNoSave are not compared. Items that are not EquipItem never stack.
        /// </summary>
        public override bool IsStackableWith(BaseItem item)
        {
            if (item is EquipItem equipItem)
            {
                if (equipItem.enchantmentStates.Count != enchantmentStates.Count)
                {
                    return false;
                }
                for (int i = 0; i < equipItem.enchantmentStates.Count; i++)
                {
                    if (enchantmentStates[i].data != equipItem.enchantmentStates[i].data)
                    {
                        return false;
                    }
                    if (enchantmentStates[i].level != equipItem.enchantmentStates[i].level)
                    {
                        return false;
                    }
                    if (enchantmentStates[i].isHidden != equipItem.enchantmentStates[i].isHidden)
                    {
                        return false;
                    }
                }
                return base.IsStackableWith(item);
            }
            return false;
        }

        public virtual bool RequireArmorRefresh()
        {
            return false;
        }

        public virtual bool RequireItemRefresh()
        {
            return false;
        }

        public virtual bool UseMultipleSlots()
        {
            return itemData.useMultipleSlots.Get();
        }

        public virtual List<ItemSlotType> GetSlots()
        {
            return itemData.usableSlots.Get();
        }

        /// <summary>
        /// An item removed while still equipped is unequipped through its holder after the base
        /// removal runs.
        /// </summary>
        public override void OnRemoveFromInventory(bool mute)
        {
            base.OnRemoveFromInventory(mute);
            if (inventory != null && equipped && Character != null)
            {
                Character.UnequipItem(filledSlots, mute);
            }
        }
        public override GameObject SpawnCollectMesh(Transform parent, bool isInventory = false)
        {
            GameObject mesh = base.SpawnCollectMesh(parent, isInventory);
            if (mesh != null)
            {
                if (ShowEnchantmentVisual())
                {
                    mesh.AddComponent<EnchantedItemVisual>().SetEnchantedColor(GetEnchantmentColor());
                }
            }
            return mesh;
        }

        /// <summary>
        /// In the inventory UI, an item counts as selected exactly when it is equipped.
        /// </summary>
        public override bool IsSelected()
        {
            return equipped;
        }
    }
}
