using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// The abilities a character knows (from its character data) and the shortcut slots they are
    /// put in. Only the first unlockedSlots slots can hold an ability.
    /// </summary>
    public class CharacterAbilityController
    {
        /// <summary>
        /// Key shown for each slot, in slot order; its length is the number of slots.
        /// </summary>
        public static readonly string[] abilityKeyMapping = { "z", "x", "c", "v", "b" };
        public static int maxSlotCount => abilityKeyMapping.Length;

        public int unlockedSlots = 1;

        /// <summary>
        /// Raised whenever the slotted abilities change.
        /// </summary>
        public Action OnChange;
        /// <summary>
        /// Raised with the slot index when a slotted ability is used.
        /// </summary>
        public Action<int> OnTrigger;

        private readonly CharacterBase character;
        private readonly List<CharacterAbility> abilities = new List<CharacterAbility>();
        private readonly CharacterAbilitySlot[] shortcuts = new CharacterAbilitySlot[maxSlotCount];

        public CharacterAbilityController(CharacterBase character)
        {
            this.character = character;
        }

        /// <summary>
        /// Collects the abilities of the character data and slots them into the unlocked slots in
        /// order.
        /// </summary>
        public void CreateState()
        {
            abilities.Clear();
            Array.Clear(shortcuts, 0, shortcuts.Length);
            if (character.characterData != null)
            {
                foreach (CharacterAbility ability in character.characterData.abilities.Get())
                {
                    if (ability != null && !abilities.Contains(ability))
                    {
                        abilities.Add(ability);
                    }
                }
            }
            foreach (CharacterAbility ability in abilities)
            {
                AutoSlotAbility(ability, false);
            }
            OnChange?.Invoke();
        }

        public List<CharacterAbility> GetAllAbilities()
        {
            return abilities;
        }

        public CharacterAbilitySlot[] GetShortcuts()
        {
            return shortcuts;
        }

        public bool IsAbilitySlotted(CharacterAbility ability)
        {
            return GetSlotIndex(ability) >= 0;
        }

        public int GetSlotIndex(CharacterAbility ability)
        {
            for (int i = 0; i < shortcuts.Length; i++)
            {
                if (shortcuts[i] != null && shortcuts[i].AbilityInstance == ability)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Puts the ability in the first free unlocked slot; returns false when none is free.
        /// </summary>
        public bool AutoSlotAbility(CharacterAbility ability)
        {
            return AutoSlotAbility(ability, true);
        }

        private bool AutoSlotAbility(CharacterAbility ability, bool notify)
        {
            if (ability == null || IsAbilitySlotted(ability))
            {
                return false;
            }
            int slots = Mathf.Min(unlockedSlots, shortcuts.Length);
            for (int i = 0; i < slots; i++)
            {
                if (shortcuts[i] == null)
                {
                    shortcuts[i] = new CharacterAbilitySlot(ability);
                    if (notify)
                    {
                        OnChange?.Invoke();
                    }
                    return true;
                }
            }
            return false;
        }

        public void UnslotAbility(CharacterAbility ability)
        {
            int index = GetSlotIndex(ability);
            if (index >= 0)
            {
                shortcuts[index] = null;
                OnChange?.Invoke();
            }
        }

        /// <summary>
        /// Uses the ability in the slot when it is off cooldown and starts its cooldown.
        /// </summary>
        public bool TriggerSlot(int index)
        {
            if (index < 0 || index >= shortcuts.Length || index >= unlockedSlots)
            {
                return false;
            }
            CharacterAbilitySlot slot = shortcuts[index];
            if (slot?.AbilityInstance == null || slot.QuickUseCooldown > 0f)
            {
                return false;
            }
            slot.QuickUseCooldown = slot.AbilityInstance.CoolDownTime;
            character.ApplyEffect(slot.AbilityInstance.StatusEffect, character);
            OnTrigger?.Invoke(index);
            return true;
        }

        /// <summary>
        /// Counts the slot cooldowns down.
        /// </summary>
        public void Update(float deltaTime)
        {
            foreach (CharacterAbilitySlot slot in shortcuts)
            {
                if (slot != null && slot.QuickUseCooldown > 0f)
                {
                    slot.QuickUseCooldown = Mathf.Max(0f, slot.QuickUseCooldown - deltaTime);
                }
            }
        }
    }
}
