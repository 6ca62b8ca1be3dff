/*
 * Exposes a "Contains" bool output that is recalculated every time it is read. It checks a
 * resolved character against either the hand-entered ItemCheck entries or an item list asset
 * resolved for the character's level. isEquipCheck chooses whether equipped items or the inventory
 * are searched. isAND chooses whether every entry is required or one is enough, and each loop
 * stops at the first result that decides the answer.
 */
using System;
using System.Collections.Generic;
using Garrato.Item;
using Garrato.RecordSystem;
using Garrato.Questing;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;

namespace Garrato.Nodes
{
    [Category("Character"), Name("Item Check"), ExecutionPriority(1)]
    [ContextDefinedOutputs(typeof(bool))]
    public class ContainsItemNode : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        [HideInInspector]
        public List<ItemCheck> items = new List<ItemCheck>();

        [HideInInspector]
        public bool isItemListAsset = false;

        [HideInInspector]
        public ItemListAsset itemList;

        /// <summary>
        /// True means every entry must be held. False means any single entry is enough.
        /// </summary>
        [HideInInspector]
        public bool isAND = true;
        
        [HideInInspector]
        public bool passesIfParent = true;

        [HideInInspector]
        public bool isEquipCheck = false;

        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character");

            // The lambda-free method is bound as the value source, so nothing is cached between
            // reads.
            var condition = AddValueOutput<bool>("Contains", "c", ContainsItemList);
        }

        private bool ContainsItemList()
        {
            var character = this.character.GetCharacter(this);
            // A missing character gives false whether isAND is set or not.
            if (character == null)
                return false;

            if (isItemListAsset)
            {
                if (itemList == null)
                    return false;

                var items = itemList.GetCountedItems(character.Stats.Level).list;

                for (int i = 0; i < items.Count; i++)
                {
                    var result = CheckItemData(character, items[i].item, items[i].count);

                    // In AND mode the first failure decides the result as false. In OR mode the
                    // first success decides it as true.
                    if (!result && isAND)
                    {
                        return false;
                    }
                    else if (result && !isAND)
                    {
                        return true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.items.Count; i++)
                {
                    var result = CheckItemData(character, this.items[i].item, this.items[i].count);

                    if (!result && isAND)
                    {
                        return false;
                    }
                    else if (result && !isAND)
                    {
                        return true;
                    }
                }
            }


            // When no entry ended the loop early, AND mode has seen only successes and OR mode
            // only failures. An empty list therefore gives true under AND and false under OR. For
            // example, OR with two missing items returns false.
            return isAND;
        }

        /// <summary>
        /// passesIfParent is forwarded unchanged to whichever collection isEquipCheck selects.
        /// </summary>
        private bool CheckItemData(CharacterBase character, ItemData item, int count)
        {
            if (isEquipCheck)
                return character.equippedItems.ContainsItemData(item, count, passesIfParent);
            else
                return character.Inventory.ContainsItemData(item, count, passesIfParent);
        }

        [Serializable]
        public class ItemCheck
        {
            public ItemData item;
            /// <summary>
            /// New entries start at a count of 1.
            /// </summary>
            public int count = 1;
        }
    }
}
