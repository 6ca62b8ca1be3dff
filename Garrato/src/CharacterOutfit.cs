/*
 * Describes a fixed clothing set that can replace the armor in a counted item list. ApplyOutfit
 * returns the input list unchanged when random is set. Otherwise it builds a new list that keeps
 * non-armor entries, and armor entries too when clearing is off, then appends each clothing item
 * with a count of one.
 */
using System;
using System.Collections.Generic;
using Garrato.Item;

namespace Garrato
{
    [Serializable]
    public class CharacterOutfit
    {
        public bool random = true;
        public bool clearOutfitItemsFromInventory = true;
        public List<ArmorItemData> clothingItems = new();

        /// <summary>
        /// The clothing list is a new list, so adding or removing items on the copy leaves this
        /// outfit alone, though the item data entries are shared.
        /// </summary>
        public CharacterOutfit Copy()
        {
            return new CharacterOutfit
            {
                random = random,
                clearOutfitItemsFromInventory = clearOutfitItemsFromInventory,
                clothingItems = new List<ArmorItemData>(clothingItems)
            };
        }
        
        public CountedItemDataList ApplyOutfit(CountedItemDataList currentList)
        {
            if (random)
            {
                return currentList;
            }
            var newList = new CountedItemDataList()
            {
                list = new List<CountedItemData>()
            };

            foreach (var itemData in currentList.list)
            {
                // Example: with clearing on, an input of a sword and a helmet plus outfit boots
                // gives sword and boots; with clearing off it gives all three.
                if (itemData.item as ArmorItemData == null || !clearOutfitItemsFromInventory)
                {
                    newList.list.Add(itemData);
                }
            }
            
            foreach (var itemData in clothingItems)
            {
                newList.list.Add(new CountedItemData(itemData, 1));
            }
            
            return newList;
        }
    }
}
