/*
 * End-to-end xunit tests that open each in-game layer from player input and check both the layer
 * shown and the game state behind it. Small helpers build the scene: Chest places a container,
 * Item makes a named stackable item with a money value, TalkTo spawns an NPC whose dialog runs a
 * chosen node, and Click sends a left pointer-down and steps one frame. Each test boots the game,
 * drives it with Program.Run input commands, and advances time with PlayerLoop.Run so delayed UI
 * can open. It then asserts on the GUI manager's CurrentLayer and the affected values, and ends
 * with NoErrors.
 */
using System.Collections.Generic;
using System.Linq;
using Garrato.Dialog;
using Garrato.Dialog.Nodes;
using Garrato.Item;
using Garrato.Nodes;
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
        // A chest 1.5 m in front of the player's spawn, holding the items.
        static StaticContainer Chest(params CountedItemData[] items)
        {
            StaticContainer chest = new GameObject("Chest").AddComponent<StaticContainer>();
            chest.transform.position = new Vector3(50, 1, 51.5f);
            // The 1 by 2 by 1 box collider gives the player's look-at a physical target to hit.
            chest.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            chest.containerName = "Chest";
            // With no item lists, the chest holds only the items passed in through
            // additionalItems.
            chest.itemLists = new List<CountedItemListAsset>();
            chest.additionalItems = new List<CountedItemData>(items);
            chest.level = new LevelValue();
            return chest;
        }

        /// <summary>
        /// Builds a stackable item and sets its display name and its money value, which defaults to
        /// 0; for example, Item("sword", 100) is priced at 100 in the trade test.
        /// </summary>
        static ItemData Item(string name, int value = 0)
        {
            ItemData data = ItemTests.Stackable(name);
            GameContent.Param(data.itemName, name);
            GameContent.Param(data.moneyValue, value);
            return data;
        }

        // An NPC 3 m ahead whose dialog greets, then runs the node; the player talks to it and lets the greeting through.
        static NonPlayerCharacter TalkTo<T>(string dataPath, System.Action<CharacterData> setup, System.Action<NonPlayerCharacter> before = null) where T : FlowCanvas.FlowNode
        {
            // The setup lambda runs while the NPC's character data is built, so the dialog graph
            // exists before the NPC spawns.
            NonPlayerCharacter npc = NPCTests.StartWithNPC(dataPath, data =>
            {
                DialogFlowGraph graph = GameContent.Ship(ScriptableObject.CreateInstance<DialogFlowGraph>());
                GreetingFlowNode greeting = graph.AddNode<GreetingFlowNode>();
                greeting.EditorGetStatement().text = "Well met.";
                // The greeting's "Out" port leads to a new T node's "In" port, so whatever T opens
                // comes right after the greeting.
                graph.ConnectPorts(greeting, "Out", graph.AddNode<T>(), "In");
                // The graph is installed before the caller's setup runs, so that setup can still
                // change the rest of the data.
                GameContent.ListParam(data.characterGraphs, new List<CharacterGraphContainer> { new CharacterGraphContainer { graph = graph } });
                setup(data);
            });
            // The before callback runs once the NPC and player are live but before the talk
            // starts, so it can adjust money or skills that the opened layer reads.
            before?.Invoke(npc);
            // Pressing E starts the talk. The 2 seconds let the greeting show, the panel click
            // passes it, and the last 0.5 seconds let node T open its layer.
            Program.Run("press E");
            PlayerLoop.Run(2f);
            GarratoGame.instance.gameUI.dialogPanel.OnPointerClick(null);
            PlayerLoop.Run(0.5f);
            return npc;
        }

        /// <summary>
        /// Shared with NPCTests. The single PlayerLoop.Step after the event lets the UI apply the
        /// click before the caller asserts.
        /// </summary>
        internal static void Click(GameObject target, ExecuteEvents.EventFunction<IPointerDownHandler> handler)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, handler);
            PlayerLoop.Step();
        }

        [Fact]
        public void LookingAtAChestListsItAndTheAltInteractKeyOpensItToTakeAnItem()
        {
            GameGUIManager gui = PlayUI();
            ItemData arrow = Item("arrow");
            StaticContainer chest = Chest(new CountedItemData(arrow, 3));
            // Half a second lets the look-at find the chest and fill the quick-loot list, which
            // shows each stack as its name and count.
            PlayerLoop.Run(0.5f);
            Assert.Equal(new[] { "arrow (3)" }, gui.hudLayer.lookAtUI.quickLootMenu.listRoot.GetComponentsInChildren<TMP_Text>().Select(t => t.text));

            // F is the alternate interact key, and on a container it opens the two-sided duel
            // inventory.
            Program.Run("press F");
            DuelInventoryUI duel = gui.duelInventoryUI;
            Assert.Same(duel, gui.CurrentLayer);
            // A pointer-down on the chest's first slot moves one arrow, leaving 2 in the chest and
            // 1 with the player.
            Click(duel.externalInventoryUI.visibleUISlots[0].gameObject, ExecuteEvents.pointerDownHandler);
            Assert.Equal(1, PlayerCharacter.instance.Inventory.GetStack(arrow).Count);
            Assert.Equal(2, chest.inventory.GetStack(arrow).Count);
            // Escape closes the duel layer and returns to the HUD.
            Program.Run("press Escape");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            NoErrors();
        }
    
        [Fact]
        public void AMerchantsTradeNodeOpensTradeWhereThePlayerBuysAboveValueAndSellsBelowIt()
        {
            // sword is assigned inside the setup lambda, so it stays null until TalkTo has run
            // that setup.
            ItemData sword = null;
            NonPlayerCharacter npc = TalkTo<MerchantDialogFlowNode>(dataPath, data =>
                GameContent.ListParam(data.merchantAdditionalItems, new List<CountedItemData> { new CountedItemData(sword = GameContent.Ship(Item("sword", 100)), 1) }));
            PlayerCharacter player = PlayerCharacter.instance;
            MerchantInventoryUI trade = GarratoGame.instance.gameUI.merchantInventoryPanel;
            Assert.Same(trade, GarratoGame.instance.gameUI.CurrentLayer);
            // The merchant gets 500 gold, and the player is set to exactly 200 by adding the
            // difference from its current money.
            npc.merchantController.goldCount = 500;
            player.AddMoney(200 - player.Money);
            ItemData pelt = Item("pelt", 20);
            player.Inventory.AddItemData(pelt);
            // A speech skill of 0 fixes the price factors used below.
            player.Stats.skills.GetStat(CoreStats.speech).BaseValue = 0;
            // Refreshes both sides so the pelt added after the layer opened gets a slot.
            trade.UpdateInventories();

            // Without speech the merchant sells at 1.55 times the value and buys at 0.45 times it.
            Click(trade.merchantInventoryUI.visibleUISlots[0].gameObject, ExecuteEvents.pointerDownHandler);
            // Selecting the merchant's sword and then the player's pelt puts each item in the
            // other side's trade list.
            Click(trade.playerInventoryUI.visibleUISlots.First(s => s.item.itemData == pelt).gameObject, ExecuteEvents.pointerDownHandler);
            // The sword's value of 100 times 1.55 gives 155.
            Assert.Equal(155, trade.playerInventoryUI.CalculateItemValue(trade.playerInventoryUI.tradeAddedItems.Items[0]).value);
            // The pelt's value of 20 times 0.45 gives 9.
            Assert.Equal(9, trade.merchantInventoryUI.CalculateItemValue(trade.merchantInventoryUI.tradeAddedItems.Items[0]).value);
            Program.Run("click Trade");
            // 200 - 155 + 9 = 54 for the player.
            Assert.Equal(54, player.Money);
            // 500 + 155 - 9 = 646 for the merchant.
            Assert.Equal(646, npc.merchantController.goldCount);
            Assert.NotNull(player.Inventory.GetStack(sword));
            Assert.Null(player.Inventory.GetStack(pelt));
            Assert.NotNull(npc.merchantController.inventory.GetStack(pelt));
            // Completing the trade closes the layer.
            Assert.False(trade.isOpen);
            NoErrors();
        }
    
        [Fact]
        public void ATrainersNodeOpensTrainingWhichRaisesASkillForItsCostUpToTheTrainersOwnLevel()
        {
            StatType blade = null;
            PlayerCharacter player = null;
            NonPlayerCharacter npc = TalkTo<OpenTrainUINode>(dataPath, data =>
                GameContent.Param(data.trainingStats, new List<StatType> { (blade = GarratoMasterData.Instance.GetStatTypeById(CoreStats.lightWeapon)) }), trainer =>
            {
                player = PlayerCharacter.instance;
                // Gives the player exactly 1000 money so the cost can be checked afterwards.
                player.AddMoney(1000 - player.Money);
                // The trainer is one level above the player's blade skill.
                trainer.Stats.skills.GetStat(blade.id).BaseValue = player.Stats.skills.GetStat(blade.id).BaseValue + 1;
            });
            GameGUIManager gui = GarratoGame.instance.gameUI;
            Assert.Same(gui.trainPanel, gui.CurrentLayer);
            CharStatValue skill = player.Stats.skills.GetStat(blade.id);
            // The next level is the base plus 1, and its cost is that level times 10, rounded up;
            // a base of 15 gives level 16 and a cost of 160.
            int level = (int)skill.BaseValue + 1, cost = Mathf.CeilToInt(level * 10f);
            Assert.Equal(cost, TrainLayerUI.GetTrainingCost(blade, player));
            TrainItemUI row = gui.trainPanel.GetComponentInChildren<TrainItemUI>();
            // Training is started by a click event on the skill's row, not a pointer-down.
            ExecuteEvents.Execute(row.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            PlayerLoop.Run(2f);
            Assert.Equal(level, skill.BaseValue);
            // The cost moves from the player to the trainer.
            Assert.Equal(1000 - cost, player.Money);
            Assert.Equal(cost, npc.Money);
            // The player now stands at the trainer's level: the rebuilt row can't be trained.
            Assert.False(gui.trainPanel.GetComponentInChildren<TrainItemUI>().GetComponent<UnityEngine.UI.Button>().interactable);
            // The Close button shuts the training layer.
            Program.Run("click Close");
            Assert.False(gui.trainPanel.isOpen);
            NoErrors();
        }
    
        [Fact]
        public void ATrainingThatLeavesTooLittleGoldForTheNextLevelDisablesItsRow()
        {
            StatType blade = null;
            PlayerCharacter player = null;
            TalkTo<OpenTrainUINode>(dataPath, data =>
                GameContent.Param(data.trainingStats, new List<StatType> { (blade = GarratoMasterData.Instance.GetStatTypeById(CoreStats.lightWeapon)) }), trainer =>
            {
                // player is captured here because this callback runs after the player exists.
                player = PlayerCharacter.instance;
                // Twice this level's cost buys the next level before paying, not after.
                player.AddMoney(2 * TrainLayerUI.GetTrainingCost(blade, player) - player.Money);
                trainer.Stats.skills.GetStat(blade.id).BaseValue = player.Stats.skills.GetStat(blade.id).BaseValue + 5;
            });
            TrainLayerUI train = GarratoGame.instance.gameUI.trainPanel;
            // Trains one level while the trainer is still 5 levels above; with a base of 15, the
            // money is 2 x 160 = 320, and 160 remains after paying, below the next cost of 170.
            ExecuteEvents.Execute(train.GetComponentInChildren<TrainItemUI>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            PlayerLoop.Run(2f);
            // Money, not the trainer's level, is what disables the rebuilt row.
            Assert.True(player.Money < TrainLayerUI.GetTrainingCost(blade, player));
            Assert.False(train.GetComponentInChildren<TrainItemUI>().GetComponent<UnityEngine.UI.Button>().interactable);
            NoErrors();
        }
    
        [Fact]
        public void ANoteSelectedInTheInventoryOpensAsABookWhosePagesTurn()
        {
            GameGUIManager gui = PlayUI();
            NoteItemData data = ScriptableObject.CreateInstance<NoteItemData>();
            // The note gets an empty pickup sound list and the base book's note prefab, so it
            // shows in the book style.
            GameContent.Param(data.pickupSounds, new List<RaltadexAudioClip>());
            GameContent.Param(data.notePrefab, GarratoMasterData.Instance.baseBookItem.notePrefab.Get());
            // A section with separator set ends its page, so "One" and "Two" fill the first spread
            // and "Three" starts the next.
            GameContent.Param(data.noteContents, new NoteItem.NoteContents { sections = new List<NoteItem.NoteSection>
            {
                new NoteItem.NoteSection { textContent = "One", separator = true }, new NoteItem.NoteSection { textContent = "Two", separator = true }, new NoteItem.NoteSection { textContent = "Three" },
            } });
            PlayerCharacter.instance.Inventory.AddItemData(data);
            Program.Run("press Tab");
            InventoryUI list = gui.GetComponentInChildren<PlayerInventoryAttacher>().playerInventory;
            // Selecting the note in the inventory opens the read-note layer instead of using the
            // item.
            Click(list.visibleUISlots[0].gameObject, ExecuteEvents.pointerDownHandler);
            ReadNoteUILayer note = gui.readNoteLayer;
            Assert.Same(note, gui.CurrentLayer);
            BookNoteStyle book = note.prefabPlacement.GetComponentInChildren<BookNoteStyle>();
            // Joins each page's texts with spaces, so an empty page reads as "".
            string[] Pages() => new[] { book.leftPage, book.rightPage }.Select(p => string.Join(" ", p.GetComponentsInChildren<TMP_Text>().Select(t => t.text))).ToArray();
            Assert.Equal(new[] { "One", "Two" }, Pages());
            Program.Run("click NextPage");
            // The second spread holds only "Three", leaving its right page blank.
            Assert.Equal(new[] { "Three", "" }, Pages());
            Program.Run("click PreviousPage");
            Assert.Equal(new[] { "One", "Two" }, Pages());
            Program.Run("press Escape");
            Assert.False(note.isOpen);
            // Escape returns to the inventory layer the note was opened from.
            Assert.Same(list.GetComponentInParent<LayerUI>(), gui.CurrentLayer);

            // Two sections on one page make a one-page book: its next page turns to no blank spread.
            NoteItemData single = ScriptableObject.CreateInstance<NoteItemData>();
            GameContent.Param(single.pickupSounds, new List<RaltadexAudioClip>());
            GameContent.Param(single.notePrefab, GarratoMasterData.Instance.baseBookItem.notePrefab.Get());
            GameContent.Param(single.noteContents, new NoteItem.NoteContents { sections = new List<NoteItem.NoteSection>
            {
                new NoteItem.NoteSection { textContent = "Four" }, new NoteItem.NoteSection { textContent = "Five" },
            } });
            PlayerCharacter.instance.Inventory.AddItemData(single);
            // The first Tab closes the inventory and the second reopens it, so the list is rebuilt
            // with the new note.
            Program.Run("press Tab");
            Program.Run("press Tab");
            // Single finds the new note's slot whatever its position, and fails if the item shows
            // twice.
            Click(list.visibleUISlots.Single(s => s.item.itemData == single).gameObject, ExecuteEvents.pointerDownHandler);
            // The book is fetched again because opening a note builds a new book instance.
            book = note.prefabPlacement.GetComponentInChildren<BookNoteStyle>();
            Assert.Equal(new[] { "Four Five", "" }, Pages());
            Program.Run("click NextPage");
            // Next page stays on the one spread when there is nothing after it.
            Assert.Equal(new[] { "Four Five", "" }, Pages());
            NoErrors();
        }
    
        [Fact]
        public void TheRestKeyOpensTheRestLayerWhoseClockWaitsTheChosenHoursUntilTheRestStops()
        {
            GameGUIManager gui = PlayUI();
            PlayerCharacter player = PlayerCharacter.instance;
            // T starts resting at once, but the rest layer appears only after a wait.
            Program.Run("press T");
            Assert.True(player.IsResting);
            PlayerLoop.Run(2.5f);
            Assert.Same(gui.restPanel, gui.CurrentLayer);
            // The target is three hours ahead, wrapping at midnight; hour 22 gives 1.
            int target = (TimeManager.Instance.GetWorldTime().hours + 3) % 24;
            // Each hour has its own button, named "Hour" followed by the number.
            Program.Run("click Hour" + target);
            Program.Run("click Wait");
            // The clock must reach the target within 1.5 seconds of play time.
            PlayerLoop.Run(1.5f);
            Assert.Equal(target, TimeManager.Instance.GetWorldTime().hours);
            // Stopping the rest clears IsResting and returns to the HUD.
            Program.Run("click StopResting");
            Assert.False(player.IsResting);
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            NoErrors();
        }
    
        [Fact]
        public void ABankedLevelUpOpensOnTheHUDAndTakingItNeedsEveryPointSpent()
        {
            GameGUIManager gui = PlayUI();
            CharacterStatsController stats = PlayerCharacter.instance.Stats;
            int level = stats.Level;
            // The sum of base skill values before spending, used to check that exactly 10 points
            // were added.
            float skills = stats.skills.statList.Sum(s => s.BaseValue);
            // LevelUp banks a level; the level-up layer then opens on the HUD and the level is
            // only taken on Apply.
            stats.LevelUp();
            PlayerLoop.Run(0.5f);
            Assert.Same(gui.levelUpLayer, gui.CurrentLayer);
            UnityEngine.UI.Button apply = gui.levelUpLayer.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name == "Apply");
            UnityEngine.UI.Button[] adds = gui.levelUpLayer.GetComponentsInChildren<UnityEngine.UI.Button>().Where(b => b.name == "Add").ToArray();
            // Five points at most to a skill: five each to the first two.
            for (int i = 0; i < 10; i++)
            {
                // Apply stays disabled until all 10 points are spent.
                Assert.False(apply.interactable);
                // i / 5 sends clicks 0 to 4 to the first Add button and clicks 5 to 9 to the
                // second.
                ExecuteEvents.Execute(adds[i / 5].gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            }
            Assert.True(apply.interactable);
            Program.Run("click Apply");
            Assert.Equal(level + 1, stats.Level);
            // Applying uses up the banked level.
            Assert.Equal(0, stats.SavedLevelUps);
            Assert.Equal(skills + 10, stats.skills.statList.Sum(s => s.BaseValue));
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            NoErrors();
        }
    
        [Fact]
        public void ATutorialShowsOnceAndTheQuicksaveMessageShows()
        {
            GameGUIManager gui = PlayUI();
            // Three seconds of play pass before the tutorial message is sent.
            PlayerLoop.Run(3f);
            TutorialInfoUI tutorial = gui.GetComponentInChildren<TutorialInfoUI>(true);
            // The tutorial's first child is the panel that is shown and hidden.
            GameObject panel = tutorial.transform.GetChild(0).gameObject;
            MessagingSystem.SendLegacyMessage(new TutorialMessage { id = "sneak", title = "Sneaking", content = "Crouch to sneak." });
            Assert.True(panel.activeSelf);
            // The title is shown with a "Tutorial: " prefix.
            Assert.Equal("Tutorial: Sneaking", panel.GetComponentsInChildren<TMP_Text>()[0].text);
            // Showing a tutorial records its id on the player.
            Assert.Contains("sneak", PlayerCharacter.instance.seenTutorials);
            // The panel hides again after about three seconds.
            PlayerLoop.Run(3f);
            Assert.False(panel.activeSelf);
            MessagingSystem.SendLegacyMessage(new TutorialMessage { id = "sneak", title = "Sneaking", content = "Crouch to sneak." });
            // A second message with the same id does not show, because the id is already recorded.
            Assert.False(panel.activeSelf);

            // F5 quicksaves and shows a generic info message.
            Program.Run("press F5");
            GameObject message = gui.GetComponentInChildren<GenericInfoUI>(true).transform.GetChild(0).gameObject;
            Assert.True(message.activeSelf);
            Assert.Equal("Quicksaved Game", message.GetComponentInChildren<TMP_Text>().text);
            NoErrors();
        }

        [Fact]
        public void HoveringAnItemInTheInventoryShowsItsInfoUntilThePointerLeaves()
        {
            GameGUIManager gui = PlayUI();
            ItemData coin = Item("coin", 5);
            PlayerCharacter.instance.Inventory.AddItemData(coin, 3);
            Program.Run("press Tab");
            InventorySlotUI slot = gui.GetComponentInChildren<PlayerInventoryAttacher>().playerInventory.visibleUISlots[0];
            Transform info = ItemInfoListUI.Instance.transform.GetChild(0);
            // The hover handlers are called directly with null event data.
            slot.OnPointerEnter(null);
            Assert.True(info.gameObject.activeSelf);
            // The info panel's title and value texts show the item's name and its money value.
            Assert.Equal(new[] { "coin", "5" }, new[] { "titleText", "valueText" }.Select(n => info.Find(n).GetComponent<TMP_Text>().text));
            slot.OnPointerExit(null);
            Assert.False(info.gameObject.activeSelf);
            NoErrors();
        }
    
        [Fact]
        public void PlayOpensCharacterCreationWhoseCreateNeedsANameAndStartsTheGameAsTheCreatedCharacterAndALoadSkipsIt()
        {
            // Starts from the main menu without a running game, so Play leads to character
            // creation.
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Program.Run("click Play");
            PlayerLoop.Run(1f);
            GameGUIManager gui = GarratoGame.instance.gameUI;
            CharacterCreateUILayer creation = gui.characterCreationPanel;
            Assert.Same(creation, gui.CurrentLayer);
            TMP_InputField name = creation.GetComponentInChildren<TMP_InputField>();
            // The generated name is two capitalised words separated by one space.
            Assert.Matches("^[A-Z][a-z]+ [A-Z][a-z]+$", name.text);
            // A name of only a space is rejected with a message dialog.
            name.text = " ";
            Program.Run("click Create");
            Assert.True(DialogMessageUI.isOpen);
            Program.Run("click Ok");
            name.text = "Aldo";
            // Switching the sex regenerates the looks but keeps the name the player typed.
            TMP_Dropdown sex = creation.transform.Find("sexDropdown").GetComponent<TMP_Dropdown>();
            // Flips the dropdown between options 0 and 1.
            sex.value = 1 - sex.value;
            Assert.Equal("Aldo", name.text);
            Program.Run("click Create");
            PlayerLoop.Run(2f);
            // The GUI manager is fetched again because Create starts a new game.
            gui = GarratoGame.instance.gameUI;
            Assert.IsType<GameHUD>(gui.CurrentLayer);
            PlayerCharacter player = PlayerCharacter.instance;
            Assert.Equal("Aldo", player.characterData.CharName);

            bool saved = false;
            // The callback sets saved once the asynchronous save finishes.
            GlobalSaveManager.Instance.SaveGameAsync("aldo", "Aldo", false, false, () => saved = true);
            PlayerLoop.Run(0.5f);
            Assert.True(saved);
            // Loading the save goes straight to the HUD with no character creation.
            GlobalSaveManager.Instance.LoadGame("aldo");
            PlayerLoop.Run(2f);
            Assert.IsType<GameHUD>(GarratoGame.instance.gameUI.CurrentLayer);
            Assert.Equal("Aldo", PlayerCharacter.instance.characterData.CharName);
            NoErrors();
        }
    
        [Fact]
        public void AMessageAfterAnOkOnlyMessageShowsToo()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Program.Run("click Play");
            PlayerLoop.Run(1f);
            CharacterCreateUILayer creation = GarratoGame.instance.gameUI.characterCreationPanel;
            // Includes inactive objects, so the dialog is found while it is hidden.
            Transform dialog = Object.FindObjectOfType<DialogMessageUI>(true).transform;
            creation.GetComponentInChildren<TMP_InputField>().text = " ";
            Program.Run("click Create");
            Assert.Equal("Missing Name", dialog.Find("Title").GetComponent<TMP_Text>().text);
            Program.Run("click Ok");
            // A 45-character name is rejected with a different title than a blank one.
            creation.GetComponentInChildren<TMP_InputField>().text = new string('a', 45);
            Program.Run("click Create");
            Assert.True(DialogMessageUI.isOpen);
            Assert.Equal("Name Invalid", dialog.Find("Title").GetComponent<TMP_Text>().text);
            // The second message is OK-only, so its Cancel button is hidden.
            Assert.False(dialog.Find("Cancel").gameObject.activeSelf);
            NoErrors();
        }

        [Fact]
        public void OkOnAMessageWithADropdownGivesItsChosenOption()
        {
            PlayUI();
            List<object> values = null;
            var options = new List<TMP_Dropdown.OptionData> { new TMP_Dropdown.OptionData("Low"), new TMP_Dropdown.OptionData("High") };
            // The dropdown starts on option 1 ("High"), and the callback receives one value for
            // each dialog object.
            DialogMessageUI.OpenDialogMessage("Quality", "", new List<DialogMessageUI.DialogMessageObject> { new DialogMessageUI.DialogMessageDropdownObject { options = options, value = 1 } }, v => values = v);
            Program.Run("click Ok");
            // Ok passes the dropdown's chosen index, 1, rather than its text.
            Assert.Equal(new List<object> { 1 }, values);
            NoErrors();
        }

        [Fact]
        public void ClickingASavedGameInTheSaveLayerOverwritesItOnlyAfterTheConfirm()
        {
            GameGUIManager gui = PlayUI();
            // Creates a save in "slot" named "Old" to be overwritten later.
            GlobalSaveManager.Instance.SaveGameAsync("slot", "Old", false);
            PlayerLoop.Run(0.5f);
            Program.Run("press Escape");
            // Escape opens the menu, and its Save button opens the save layer.
            Program.Run("click Save");
            void ClickRow() => ExecuteEvents.Execute(gui.saveGamePanel.saveList.GetComponentInChildren<SaveFileUI>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            ClickRow();
            Assert.True(DialogMessageUI.isOpen);
            // Cancel leaves the existing save as it was.
            Program.Run("click Cancel");
            PlayerLoop.Run(0.5f);
            Assert.Equal("Old", GlobalSaveManager.Instance.GetSaveHead("slot").saveName);
            ClickRow();
            Program.Run("click Ok");
            PlayerLoop.Run(0.5f);
            // After Ok, the overwritten save's name reads "slot", and the save layer closes.
            Assert.Equal("slot", GlobalSaveManager.Instance.GetSaveHead("slot").saveName);
            Assert.False(gui.saveGamePanel.isOpen);
            NoErrors();
        }
    }
}
