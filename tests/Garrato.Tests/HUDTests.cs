using System.Collections.Generic;
using System.Linq;
using Garrato.Item;
using Garrato.Player;
using Garrato.UI;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class HUDTests : GameTest
    {
        GameGUIManager Play()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Program.Run("click Play");
            PlayerLoop.Run(1f);
            return GarratoGame.instance.gameUI;
        }

        // The text of a HUD entry's child text object.
        static string Text(Component entry, string child) => entry.transform.Find(child).GetComponent<TMP_Text>().text;

        [Fact]
        public void AQuickSlotKeyOverTheHoveredItemSlotsItTheHUDShowsItAndTheWheelSelectsAFavourite()
        {
            GameGUIManager gui = Play();
            PlayerCharacter player = PlayerCharacter.instance;
            SlateSpellItemData data = CombatTests.BuffSlate(ItemTests.Effect("ward"), 10f);
            Sprite icon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            GameContent.Param(data.icon, icon);
            // The inventory prices the slate from the balance sheet's spell price table.
            RPGBalanceSheet.Instance.spellMoneyCost = new LevelRange(new int[0], new float[0]);
            BaseItem slate = player.Inventory.AddItemData(data)[0];
            ItemStack stack = player.Inventory.GetStack(slate);
            Transform bar = gui.GetComponentInChildren<HUDQuickslotUI>(true).listRoot;

            Program.Run("press Tab");
            InventoryUI list = gui.GetComponentInChildren<PlayerInventoryAttacher>().playerInventory;
            list.visibleUISlots[0].OnPointerEnter(null);
            // quickslot2 is bound to key 3; the bar shows the slot's key and the item's icon.
            Program.Run("press Alpha3");
            Assert.Same(stack, player.QuickSlotController.GetShortcut(2).Stack);
            HUDQuickSlotItemUI entry = Assert.Single(bar.GetComponentsInChildren<HUDQuickSlotItemUI>());
            Assert.Equal("3", Text(entry, "Key"));
            Assert.Same(icon, entry.transform.Find("Icon").GetComponent<Image>().sprite);
            // Another key moves it; the slot's own key takes it out again.
            Program.Run("press Alpha5");
            Assert.Null(player.QuickSlotController.GetShortcut(2));
            Assert.Equal("5", Text(Assert.Single(bar.GetComponentsInChildren<HUDQuickSlotItemUI>()), "Key"));
            Program.Run("press Alpha5");
            Assert.Null(player.QuickSlotController.GetShortcut(4));
            Assert.Empty(bar.GetComponentsInChildren<HUDQuickSlotItemUI>());

            // The favourites key makes it a favourite; held on the HUD it shows the wheel, and releasing it on the entry equips it.
            Program.Run("press Q");
            Assert.Same(stack, Assert.Single(player.QuickSlotController.GetFavorites()).Stack);
            Program.Run("press Tab");
            QuickSlotListUI wheel = gui.GetComponentInChildren<QuickSlotListUI>(true);
            Program.Run("down Q");
            Assert.True(wheel.gameObject.activeSelf);
            InputState.SetMousePosition(wheel.transform.position + Vector3.up * wheel.radius);
            PlayerLoop.Step();
            Assert.Equal(0, wheel.Highlighted);
            Program.Run("up Q");
            Assert.False(wheel.gameObject.activeSelf);
            Assert.True(((EquipItem)slate).equipped);
            NoErrors();
        }
    }
}
