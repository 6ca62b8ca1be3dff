using System.Collections.Generic;
using System.Linq;
using Garrato.Item;
using Garrato.Player;
using Garrato.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    /// <summary>The in-game layers a job opens from the player's input: containers, trade, training, notes, rest, level-up, creation, messages.</summary>
    public class LayerTests : GameTest
    {
        GameGUIManager Play()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Program.Run("click Play");
            PlayerLoop.Run(1f);
            return GarratoGame.instance.gameUI;
        }

        // A chest 1.5 m in front of the player's spawn, holding the items.
        static StaticContainer Chest(params CountedItemData[] items)
        {
            StaticContainer chest = new GameObject("Chest").AddComponent<StaticContainer>();
            chest.transform.position = new Vector3(50, 1, 51.5f);
            chest.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            chest.containerName = "Chest";
            chest.itemLists = new List<CountedItemListAsset>();
            chest.additionalItems = new List<CountedItemData>(items);
            chest.level = new LevelValue();
            return chest;
        }

        static ItemData Item(string name)
        {
            ItemData data = ItemTests.Stackable(name);
            ItemTests.Param(data.itemName, name);
            return data;
        }

        static void Click(GameObject target, ExecuteEvents.EventFunction<IPointerDownHandler> handler)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, handler);
            PlayerLoop.Step();
        }

        [Fact]
        public void LookingAtAChestListsItAndTheAltInteractKeyOpensItToTakeAnItem()
        {
            GameGUIManager gui = Play();
            ItemData arrow = Item("arrow");
            StaticContainer chest = Chest(new CountedItemData(arrow, 3));
            PlayerLoop.Run(0.5f);
            Assert.Equal(new[] { "arrow (3)" }, gui.hudLayer.lookAtUI.quickLootMenu.listRoot.GetComponentsInChildren<TMP_Text>().Select(t => t.text));

            Program.Run("press F");
            DuelInventoryUI duel = gui.duelInventoryUI;
            Assert.Same(duel, gui.CurrentLayer);
            Click(duel.externalInventoryUI.visibleUISlots[0].gameObject, ExecuteEvents.pointerDownHandler);
            Assert.Equal(1, PlayerCharacter.instance.Inventory.GetStack(arrow).Count);
            Assert.Equal(2, chest.inventory.GetStack(arrow).Count);
            Program.Run("press Escape");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            NoErrors();
        }
    }
}
