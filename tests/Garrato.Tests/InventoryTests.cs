/*
 * Exercises the inventory and item-entry types directly, without booting the game: stack grouping,
 * counts and change events, then the random amount range of a character's item entry.
 */
using System.Linq;
using Garrato.Item;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class InventoryTests
    {
        private static ItemData MakeItem(string name, bool stackable)
        {
            ItemData data = ScriptableObject.CreateInstance<ItemData>();
            data.name = name;
            data.stackable.Set(stackable);
            return data;
        }

        [Fact]
        public void StackableItemsShareAStackAndOthersDoNot()
        {
            PlayerLoop.Reset();
            ItemData arrow = MakeItem("arrow", true);
            ItemData sword = MakeItem("sword", false);
            Inventory inventory = new Inventory();
            // Counts OnInventoryChange; the expected 3 means one event per add or remove call, not
            // one per item.
            int changes = 0;
            inventory.OnInventoryChange += () => changes++;

            inventory.AddItemData(arrow, 5);
            inventory.AddItemData(sword, 2);

            // Five stackable arrows share one stack while each of the two swords gets its own, so
            // 3 stacks hold 7 items.
            Assert.Equal(3, inventory.Stacks.Count);
            Assert.Equal(5, inventory.GetStack(arrow).Count);
            Assert.Equal(7, inventory.Items.Count);
            Assert.True(inventory.ContainsItemData(arrow, 5));
            Assert.False(inventory.ContainsItemData(arrow, 6));

            inventory.RemoveItemData(arrow, 5);
            Assert.Null(inventory.GetStack(arrow));
            Assert.Equal(2, inventory.Stacks.Count);
            Assert.Equal(3, changes);
        }

        [Fact]
        public void ACharacterItemEntryGivesFromItsMinimumToItsMaximumAmount()
        {
            CharacterDataItem entry = new CharacterDataItem { amountMin = 1, amountMax = 2 };
            // A hundred draws make it very likely both ends appear; Contains(2) checks that the
            // maximum is reachable, so the range is inclusive.
            int[] amounts = Enumerable.Range(0, 100).Select(_ => entry.GetAmount()).ToArray();
            Assert.Contains(2, amounts);
            Assert.All(amounts, amount => Assert.InRange(amount, 1, 2));
        }
    }
}
