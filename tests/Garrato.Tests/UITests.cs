/*
 * Tests the in-game GUI through simulated keys and clicks on a game that PlayUI has started.
 * GameGUIManager keeps a stack of LayerUI layers with the HUD at the bottom, and the tests check
 * which layer is current, which layers are open but hidden, and whether the game is paused, with
 * Time.timeScale at 0 or 1. The same key presses are also checked for the inventory list and its
 * category tabs, the key hints for a hovered item, options that are applied, saved to game.json
 * and passed to the audio mixer, and for layers and states that block the layer keys. The helpers
 * at the end read the rows' names and send a pointer event, then step one frame so its effects
 * show before the next assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garrato.Item;
using Garrato.Player;
using Garrato.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class UITests : GameTest
    {

        [Fact]
        public void EscapeOpensThePauseMenuAndPausesEscapeAgainResumesAndQuitGoesToTheMainMenu()
        {
            GameGUIManager gui = PlayUI();
            Program.Run("press Escape");
            // The pause panel must be the top layer and also active, and pausing sets the time
            // scale to 0.
            Assert.Same(gui.pausePanel, gui.CurrentLayer);
            Assert.True(gui.pausePanel.gameObject.activeSelf);
            Assert.True(GarratoGame.instance.isPaused);
            Assert.Equal(0f, Time.timeScale);

            // A second Escape closes the pause panel and puts the time scale back to 1.
            Program.Run("press Escape");
            Assert.IsType<GameHUD>(gui.CurrentLayer);
            Assert.False(gui.pausePanel.isOpen);
            Assert.False(GarratoGame.instance.isPaused);
            Assert.Equal(1f, Time.timeScale);

            // Resume closes it as well; Quit asks, and "to menu" loads the main menu.
            Program.Run("press Escape");
            // Buttons are clicked by name; Resume must leave the HUD on top and the game unpaused,
            // as Escape does.
            Program.Run("click Resume");
            Assert.IsType<GameHUD>(gui.CurrentLayer);
            Assert.False(GarratoGame.instance.isPaused);
            Program.Run("press Escape");
            Program.Run("click Quit");
            Program.Run("click QuitToMenu");
            // One second of loop lets the main menu scene load; quitting from a paused game must
            // still leave the time scale at 1.
            PlayerLoop.Run(1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheInventoryKeyListsThePlayersItemsByCategoryAndClickingArmourEquipsIt()
        {
            GameGUIManager gui = PlayUI();
            PlayerCharacter player = PlayerCharacter.instance;
            PlayerInventoryAttacher screen = gui.GetComponentInChildren<PlayerInventoryAttacher>(true);
            InventoryUI list = screen.playerInventory;
            ArmorItemData plateData = ItemTests.Armor("breastplate", 10f, ItemSlotType.ChestArmor);
            // GameContent.Param gives the plate the list's second category and the coin the third,
            // matching the tabs clicked at indices 1 and 2 below.
            GameContent.Param(plateData.category, list.categories[1]);
            ItemData coinData = ItemTests.Stackable("coin");
            GameContent.Param(coinData.itemName, "coin");
            GameContent.Param(coinData.category, list.categories[2]);
            // AddItemData returns the created items; the single plate is kept to compare with the
            // chest slot after equipping.
            BaseItem plate = player.Inventory.AddItemData(plateData)[0];
            // The three coins share one row, shown as "coin (3)".
            player.Inventory.AddItemData(coinData, 3);

            Program.Run("press Tab");
            // The inventory screen's own LayerUI becomes the current layer, and the HUD is
            // deactivated under it.
            LayerUI layer = screen.GetComponent<LayerUI>();
            Assert.Same(layer, gui.CurrentLayer);
            Assert.False(gui.hudLayer.gameObject.activeSelf);
            // All items first (sorted by name), then a category tab shows only its own.
            Assert.Equal(new[] { "breastplate", "coin (3)" }, Names(list));
            ItemCategoryButtonUI[] tabs = list.categoryList.GetComponentsInChildren<ItemCategoryButtonUI>();
            Click(tabs[2].gameObject, ExecuteEvents.pointerClickHandler);
            Assert.Equal(new[] { "coin (3)" }, Names(list));
            Click(tabs[1].gameObject, ExecuteEvents.pointerClickHandler);
            Assert.Equal(new[] { "breastplate" }, Names(list));

            // A left click on the armour's row equips it and the row shows it equipped.
            Click(list.visibleUISlots[0].gameObject, ExecuteEvents.pointerDownHandler);
            Assert.Same(plate, player.equippedItems.GetItem(ItemSlotType.ChestArmor));
            Assert.True(list.visibleUISlots[0].equippedImage.enabled);

            // Tab again returns to the HUD; the inventory never pauses the game.
            Program.Run("press Tab");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            Assert.False(layer.gameObject.activeSelf);
            Assert.False(GarratoGame.instance.isPaused);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheHoveredInventoryItemShowsItsKeyHintsAndLeavingItClearsThem()
        {
            GameGUIManager gui = PlayUI();
            // A single buff slate makes the first visible row one with known hints.
            PlayerCharacter.instance.Inventory.AddItemData(CombatTests.BuffSlate(ItemTests.Effect("ward"), 10f));
            Program.Run("press Tab");
            InventorySlotUI slot = gui.GetComponentInChildren<PlayerInventoryAttacher>().playerInventory.visibleUISlots[0];
            InputPanelUI panel = gui.GetComponentInChildren<InputPanelUI>();
            // The pointer handlers are called with null event data. A frame passes before the
            // panel is read, here and after leaving.
            slot.OnPointerEnter(null);
            PlayerLoop.Step();
            InputPanelOptionUI[] hints = panel.GetComponentsInChildren<InputPanelOptionUI>();
            Assert.Equal(new[] { "Equip", "Quickslot", "Favorite", "Drop Item" }, hints.Select(h => h.transform.Find("Label").GetComponent<TMPro.TMP_Text>().text));
            // Quickslot has an empty key label, while Equip, Favorite and Drop show LMB, Q and X.
            Assert.Equal(new[] { "LMB", "", "Q", "X" }, hints.Select(h => h.GetComponentInChildren<InputKeyDisplayUI>().keyText.text));
            Assert.True(panel.GetComponent<UnityEngine.UI.Image>().enabled);
            slot.OnPointerExit(null);
            PlayerLoop.Step();
            Assert.Empty(panel.GetComponentsInChildren<InputPanelOptionUI>());
            Assert.False(panel.GetComponent<UnityEngine.UI.Image>().enabled);
            NoErrors();
        }

        [Fact]
        public void AnOptionChangedAndAppliedIsTheCurrentSettingAndIsSavedToGameJsonAndTheVolumesReachTheMixer()
        {
            GameGUIManager gui = PlayUI();
            // Reads a mixer parameter in dB and fails the test if the mixer has no such parameter.
            float Volume(string name) { Assert.True(DefaultGameSettingsAsset.Instance.mixer.GetFloat(name, out float dB)); return dB; }
            Program.Run("press Escape");
            Program.Run("click Options");
            OptionsMenuUI options = gui.optionsPanel;
            Assert.Same(options, gui.CurrentLayer);
            // The player drags the sliders: the volume is heard at once, the sensitivity waits for Apply.
            options.gamePanel.masterAudioSlider.value = 5f;
            options.gamePanel.musicAudioSlider.value = 0f;
            options.gamePanel.mouseSensitivity.value = 4.5f;
            Assert.Equal(-40f, GarratoSettings.currentGameSettings.audio_master, 3);
            Assert.Equal(-40f, Volume("audio_master"));
            Assert.Equal(-80f, Volume("audio_music"));
            Assert.Equal(0f, Volume("audio_sfx"));
            // Apply is interactable while changes are pending; applying turns it off, stores the
            // sensitivity and writes game.json.
            Assert.True(options.applyButton.interactable);
            Program.Run("click Apply");
            Assert.Equal(4.5f, GarratoSettings.currentGameSettings.mouseSensitivity);
            Assert.False(options.applyButton.interactable);
            Assert.True(File.Exists(Path.Combine(dataPath, "game.json")));
            Assert.Empty(errors);

            // The next boot reads them back from game.json, and its menu's mixer has the volumes.
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Assert.Equal(4.5f, GarratoSettings.currentGameSettings.mouseSensitivity);
            Assert.Equal(-40f, GarratoSettings.currentGameSettings.audio_master, 3);
            Assert.Equal(-40f, Volume("audio_master"));
            Assert.Equal(-80f, Volume("audio_music"));
            // Each sound plays through its type's group.
            RaltadexAudioClip clip = ScriptableObject.CreateInstance<RaltadexAudioClip>();
            clip.clip = AudioClip.Create("sound", 44100, 1, 44100, false);
            Assert.Equal("Music", SoundManager.PlayAudio(clip, MixerGroup.music).audioSource.outputAudioMixerGroup.name);
            Assert.Equal("Ambient", SoundManager.PlayAudio(clip, MixerGroup.rainWeather).audioSource.outputAudioMixerGroup.name);
            Assert.Equal("SFX", SoundManager.PlayAudio(clip, MixerGroup.voice).audioSource.outputAudioMixerGroup.name);
        }

        [Fact]
        public void ALayerOpenedOverAnotherHidesItAndClosingShowsItAgain()
        {
            GameGUIManager gui = PlayUI();
            Program.Run("press Escape");
            Program.Run("click Options");
            // The pause menu stays on the stack, open but hidden, under the options.
            Assert.Equal(new LayerUI[] { gui.hudLayer, gui.pausePanel, gui.optionsPanel }, gui.LayerStack);
            Assert.True(gui.pausePanel.isOpen);
            // The pause panel stays open but inactive while the options layer covers it.
            Assert.False(gui.pausePanel.gameObject.activeSelf);
            Assert.True(GarratoGame.instance.isPaused);
            // Escape closes only the top layer; the pause menu shows again, still paused.
            Program.Run("press Escape");
            Assert.Same(gui.pausePanel, gui.CurrentLayer);
            Assert.True(gui.pausePanel.gameObject.activeSelf);
            Assert.True(GarratoGame.instance.isPaused);
            Program.Run("click Options");
            // Close on the options acts like Escape and leaves the pause panel on top.
            Program.Run("click Close");
            Assert.Same(gui.pausePanel, gui.CurrentLayer);
            Program.Run("press Escape");
            Assert.Equal(new LayerUI[] { gui.hudLayer }, gui.LayerStack);
            Assert.False(GarratoGame.instance.isPaused);
            // A layer opened on a reset stack closes every layer that was open.
            Program.Run("press Escape");
            Program.Run("click Options");
            // Opening the HUD with the second argument true resets the stack. Here that closes the
            // dialog, options and pause layers and unpauses the game.
            gui.OpenLayer(gui.dialogPanel);
            gui.OpenLayer(gui.hudLayer, true);
            Assert.Equal(new LayerUI[] { gui.hudLayer }, gui.LayerStack);
            Assert.False(gui.pausePanel.isOpen);
            Assert.False(GarratoGame.instance.isPaused);
            // An animated layer shown again before its hide delay ends stays shown.
            gui.hudLayer.enableAnimation = true;
            gui.OpenLayer(gui.dialogPanel);
            gui.CloseLayer(gui.dialogPanel);
            PlayerLoop.Run(0.5f);
            Assert.True(gui.hudLayer.gameObject.activeSelf);
            Assert.Empty(errors);
        }

        [Fact]
        public void KeysOpenNoLayerOverALayerThatLocksThemNorWhileTheKeyboardIsDisabled()
        {
            GameGUIManager gui = PlayUI();
            // The inventory key opens only from the HUD: not over the pause menu.
            Program.Run("press Escape");
            Program.Run("press Tab");
            Assert.Same(gui.pausePanel, gui.CurrentLayer);
            Program.Run("press Escape");

            // The dialog takes no layer keys, Escape included, and only locks the mouse.
            gui.OpenLayer(gui.dialogPanel);
            Program.Run("press Escape");
            Program.Run("press Tab");
            Assert.Same(gui.dialogPanel, gui.CurrentLayer);
            Assert.False(GarratoGame.instance.timeStopped);
            gui.CloseLayer(gui.dialogPanel);
            Assert.Same(gui.hudLayer, gui.CurrentLayer);

            // While the keyboard is disabled, no layer key works; once it is enabled again, Escape
            // opens the pause panel.
            GarratoGame.instance.SetKeyboardDisabled(true);
            Program.Run("press Escape");
            Program.Run("press Tab");
            Assert.Same(gui.hudLayer, gui.CurrentLayer);
            GarratoGame.instance.SetKeyboardDisabled(false);
            Program.Run("press Escape");
            Assert.Same(gui.pausePanel, gui.CurrentLayer);
            Assert.Empty(errors);
        }

        // The rows' name column as shown.
        internal static string[] Names(InventoryUI list) => list.visibleUISlots.Select(s => s.columnList.GetComponentInChildren<ItemSlotColumnUI>().text.text).ToArray();

        // A left click on the object, as the event system sends it.
        static void Click<T>(GameObject target, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
        {
            // A left-button event built on the current EventSystem; the caller picks the handler,
            // such as a click or a pointer-down.
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, handler);
            // One frame step so the handler's effects show before the caller asserts.
            PlayerLoop.Step();
        }
    }
}
