/*
 * Adds or removes items on a character's inventory, then continues the flow. The items are either
 * one item with a count or an item list asset whose contents depend on the character's level.
 * Begin runs AddItems and calls the output once AddItems returns, including when AddItems stops
 * early because the character, item or list is missing. If messages are enabled and the character
 * is the player instance, the node sends one custom message or one inventory-change message per
 * item. The displayed name follows the removeItems and isSingleItem toggles.
 */
using System.Collections.Generic;
using Garrato.Item;
using Garrato.UI;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Character"), Name("Add or Remove Items"), ExecutionPriority(1)]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    public class AddItemListNode : RaltadexFlowNode
    {
        public bool isSingleItem = false;

        [ShowIf("isSingleItem", 1)]
        public ItemData singleItem;

        [ShowIf("isSingleItem", 1)]
        public int singleItemCount;

        [ShowIf("isSingleItem", 0)]
        public ItemListAsset itemList;

        public CharacterGraphRef character = new CharacterGraphRef();

        public bool showMessage = true;

        /// <summary>
        /// This field is visible only when enableCustomMessage is set, and that toggle is itself
        /// visible only when showMessage is set.
        /// </summary>
        [ShowIf("enableCustomMessage", 1)]
        public string customMessage = "Added a list";

        public bool removeItems = false;
        public bool mute = false;

        [ShowIf("showMessage", 1)]
        public bool enableCustomMessage = false;

        /// <summary>
        /// The output is kept so that Begin can continue the same flow after the inventory change.
        /// </summary>
        private FlowOutput output;

        protected override void RegisterPorts()
        {
            var input = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");

            PortRow row = new PortRow();
            row.input = input;
            row.output = output;

            row.HideAllLabels();
            row.HideAllIcons();
            row.goToTop = true;

            StartPortRows();

            AddPortRow(row);
        }

        public override string name
        {
            get
            {
                // Each combination of the two toggles has its own title. For example, removeItems
                // true with isSingleItem false gives "Remove Item List".
                if (removeItems && isSingleItem)
                    return "Remove Item";
                else if (removeItems && !isSingleItem)
                    return "Remove Item List";
                else if (!removeItems && isSingleItem)
                    return "Add Item";
                else
                    return "Add Item List";
            }
        }

        private void Begin(Flow f)
        {
            AddItems();
            output.Call(f);
        }

        private void AddItems()
        {
            var character = this.character.GetCharacter(this);
            if (character == null)
                return;

            // This list is used only for the messages. In list mode it is replaced by the list
            // returned from the asset.
            List<CountedItemData> list = new List<CountedItemData>();

            if (isSingleItem)
            {
                // A zero or negative count skips the whole step, so there is no inventory change
                // and no message.
                if (singleItem == null || singleItemCount <= 0)
                    return;

                list.Add(new CountedItemData(singleItem, singleItemCount));

                if (removeItems)
                    character.Inventory.RemoveItemData(singleItem, singleItemCount, mute);
                else
                    character.Inventory.AddItemData(singleItem, singleItemCount, mute);
            }
            else
            {
                if (itemList == null)
                    return;

                // The counted items are resolved for the character's current level, so the same
                // asset can give different items at different levels.
                var items = itemList.GetCountedItems(character.Stats.Level);

                list = items.list;

                if (removeItems)
                    character.Inventory.RemoveItems(items, mute);
                else
                    character.Inventory.AddItems(items, mute);
            }

            // Messages go only to the player. The check compares the resolved character with
            // PlayerCharacter.instance by reference.
            if (showMessage && character == PlayerCharacter.instance)
            {
                if (enableCustomMessage)
                {
                    MessagingSystem.SendLegacyMessage(new InventoryChangeMessage().AddText(customMessage));
                    // Returning here means the custom text replaces the per-item messages.
                    return;
                }
                
                for (int i = 0; i < list.Count; i++)
                {
                    // Removals send negative counts. For example, removing 3 of an item sends -3.
                    MessagingSystem.SendLegacyMessage(new InventoryChangeMessage(list[i].item, removeItems ? -list[i].count : list[i].count));
                }
            }
        }
    }
}
