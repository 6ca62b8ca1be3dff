/*
 * Runs pickpocketing between the player and one non-player character through the shared duel
 * inventory screen. OpenPickpocket resets two tracking lists and hands the screen its callbacks:
 * picking a player item plants one of it on the character, and picking one of the character's
 * items takes the whole stack. Both paths roll PickpocketSuccess, and a failed roll lowers the
 * character's relationship with the thief, raises OnPickpocketFail and closes the screen. On
 * close, every item moved during the session gets a second pickpocket event, and taken items are
 * flagged as stolen. OpenPickpocket must run before any callback, since it creates the lists they
 * fill.
 */
using System;
using System.Collections.Generic;
using Garrato.Item;
using Garrato.UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.Windows;
using Action = System.Action;
using Object = System.Object;
using Random = UnityEngine.Random;

namespace Garrato
{
    public class PickpocketController
    {
        private NonPlayerCharacter character;

        /// <summary>
        /// Items taken from the character in the current session; they are flagged as stolen only
        /// when the screen closes.
        /// </summary>
        private List<BaseItem> pickpocketRemovedItems;
        /// <summary>
        /// Items planted on the character in the current session, replayed as events on close.
        /// </summary>
        private List<BaseItem> pickpocketAddedItems;

        /// <summary>
        /// Raised after a failed roll, once the relationship penalty is applied, with the item and
        /// the thief.
        /// </summary>
        public event Action<BaseItem, CharacterBase> OnPickpocketFail;

        public PickpocketController(NonPlayerCharacter character)
        {
            this.character = character;
        }

        public void OpenPickpocket()
        {
            // New lists on each opening, so events on close cover only this session.
            pickpocketRemovedItems = new List<BaseItem>();
            pickpocketAddedItems = new List<BaseItem>();
            DuelInventoryUI.DuelInventoryUIActions actions = new DuelInventoryUI.DuelInventoryUIActions()
            {
                onPlayerSelect = OnPickpocketPlayerSelect,
                onExternalSelect = OnPickpocketSelfSelect,
                onClose = OnPickpocketClose,
                hideItem = HidePickpocketItem
            };
            string name = character.characterData.CharName;
            PlayerCharacter.instance.OpenDuelInventory(character.Inventory, name, actions, false);
        }

        public bool HidePickpocketItem(ItemStack stack)
        {
            // Equipped gear is hidden from the screen, which matches PickpocketSuccess always
            // failing for equipped items.
            if (stack.Item is EquipItem equipItem)
            {
                return equipItem.equipped;
            }

            return false;
        }

        public bool CanPickpocket()
        {
            // All four conditions must hold: the player crouches, the character is not busy, its
            // data allows pickpocketing, and its sensors do not currently see the player.
            if (PlayerCharacter.instance.IsCrouching && !character.IsBusy &&
                character.characterData.canBePickpocketed.Get() &&
                !character.sensorsController.CanSeeCharacterExpensive(PlayerCharacter.instance, false, 0.2f))
            {
                return true;
            }

            return false;
        }

        private void OnPickpocketPlayerSelect(InventorySlotUI slotUI, int mouse, bool selected, bool shift, System.Action onComplete)
        {
            PlayerCharacter player = PlayerCharacter.instance;

            // On failure the screen closes and onComplete is not called.
            if (!PickpocketSuccess(player, slotUI.item, 1))
            {
                TriggerOnPickpocketFailure(slotUI.item, player);
                player.CloseDuelInventory();
                return;
            }
            
            // Only one item is moved, and the odds are weighed on that single item.
            player.Inventory.RemoveItem(slotUI.item, 1, false);
            character.Inventory.AddItem(slotUI.item);
            
            player.TriggerOnPickpocket(slotUI.item, false, character, CharacterBase.ItemTakeEventType.onTransfer);
            pickpocketAddedItems.Add(slotUI.item);
            SoundManager.PlayAudioAtPoint(slotUI.item.itemData.pickupSounds.Get(), character.transform.position, MixerGroup.ui, 1f, false);
            onComplete();
        }
        
        private void OnPickpocketSelfSelect(InventorySlotUI slotUI, int mouse, bool selected, bool shift, System.Action onComplete)
        {
            // The whole stack count is weighed in the roll, so larger stacks are heavier and, when
            // value counts, worth more.
            if (TrySelfSelectPickpocket(slotUI.item, slotUI.stack.Count))
            {
                pickpocketRemovedItems.Add(slotUI.item);
            }
            onComplete();
        }

        private void OnPickpocketClose()
        {
            // Planted items come first, and they are not marked as stolen.
            for (int i = 0; i < pickpocketAddedItems.Count; i++)
            {
                PlayerCharacter.instance.TriggerOnPickpocket(pickpocketAddedItems[i], false, character, CharacterBase.ItemTakeEventType.onCloseInventory);
            }
            for (int i = 0; i < pickpocketRemovedItems.Count; i++)
            {
                pickpocketRemovedItems[i].isStolen = true;
                PlayerCharacter.instance.TriggerOnPickpocket(pickpocketRemovedItems[i], true, character, CharacterBase.ItemTakeEventType.onCloseInventory);
            }
        }

        private bool TrySelfSelectPickpocket(BaseItem item, int count)
        {
            PlayerCharacter player = PlayerCharacter.instance;
            // Taking passes useValue, so the item's money value raises the fail chance; planting
            // leaves the value term at its add constant.
            if (!PickpocketSuccess(player, item, count, true))
            {
                TriggerOnPickpocketFailure(item, player);
                player.CloseDuelInventory();
                return false;
            }
            
            character.Inventory.RemoveItem(item, count, false);
            player.Inventory.AddItem(item);
            player.TriggerOnPickpocket(item, true, character, CharacterBase.ItemTakeEventType.onTransfer);
            SoundManager.PlayAudioAtPoint(item.itemData.pickupSounds.Get(), character.transform.position, MixerGroup.ui, 1f, false);
            return true;
        }

        public void OnQuicklootPickpocket(ItemStack itemStack)
        {
            // Goes straight to the transfer, so the item is not added to pickpocketRemovedItems
            // and gets no close event or stolen flag.
            TrySelfSelectPickpocket(itemStack.Item, itemStack.Count);
        }

        private bool PickpocketSuccess(CharacterBase thief, BaseItem item, int count, bool useValue = false)
        {
            RPGBalanceSheet sheet = RPGBalanceSheet.Instance;

            int enemyLevel = item.inventory.OwnerChar.Stats.Level;
            
            float agility = thief.Stats.attributes.stats[CoreStats.agility].Value;
            float thievery = thief.Stats.skills.stats[CoreStats.thievery].Value;
            
            float weight = item.GetFullItemWeight() * count;
            float value = useValue ? item.GetFullItemMoneyValue() * count : 0;

            // Items the character has equipped can never be taken or placed, whatever the odds.
            if (character.equippedItems.GetAllItems().Contains(item as EquipItem))
            {
                return false;
            }

            // Each term has an add constant and a multiplier. For example, a base of 0.5 times
            // weight and value terms of 1, divided by skill and attribute terms whose product is
            // 2, gives a fail chance of 0.25.
            float fail = sheet.pickpocketAdd + (sheet.pickpocketTargetAdd + enemyLevel * sheet.pickpocketTargetMult);
            fail *= (sheet.pickpocketItemWeightAdd + weight * sheet.pickpocketItemWeightMult);
            fail *= (sheet.pickpocketItemValueAdd + value * sheet.pickpocketItemValueMult);
            // The fail chance is divided by the skill term and by the attribute term, so more
            // thievery or agility lowers it.
            fail /= (sheet.pickpocketSkillAdd + thievery * sheet.pickpocketSkillMult) * (sheet.pickpocketAttributeAdd + agility * sheet.pickpocketAttributeMult);
            
            // Random.value lies between 0 and 1, so with fail at 0.25 the roll succeeds about 75
            // percent of the time, and a fail of 1 or more never succeeds.
            return Random.value > fail;
        }

        private void TriggerOnPickpocketFailure(BaseItem item, CharacterBase thief)
        {
            // The penalty of 2 applies on every failure, before listeners are told.
            character.Relationships.ModifyRelationshipWith(thief, -2f, false);
            OnPickpocketFail?.Invoke(item, thief);
        }
    }
}
