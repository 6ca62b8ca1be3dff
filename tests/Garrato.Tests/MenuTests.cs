/*
 * Runs the save and load paths through the game's menus. A new game is played, moved and saved by
 * name from the pause menu. Later facts reload it from the main menu's Continue or Load list, or
 * from the death screen, and each checks that the player is back within 0.1 of the saved spot. The
 * last fact boots the same data folder twice to check that an answered prompt stays answered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garrato.Player;
using Garrato.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    // Saving from the pause menu, continuing and loading from the main menu, and the death screen's load.
    public class MenuTests : GameTest
    {

        // Plays a new game, walks a little and saves it from the pause menu under a new name; returns where the player stood.
        Vector3 PlayAndSave(string name)
        {
            // Holding W for 1 s moves the player, so the save records a position reached by
            // walking.
            Play();
            Program.Run("hold W 1");
            Vector3 saved = PlayerCharacter.instance.transform.position;
            GameGUIManager gui = GarratoGame.instance.gameUI;
            Program.Run("press Escape");
            Program.Run("click Save");
            // The save button stays disabled until a name is typed and is enabled once one is.
            Assert.Same(gui.saveGamePanel, gui.CurrentLayer);
            Assert.False(gui.saveGamePanel.saveButton.interactable);
            gui.saveGamePanel.inputBox.text = name;
            Assert.True(gui.saveGamePanel.saveButton.interactable);
            Program.Run("click SaveGameButton");
            // Half a second lets the save be written before the layer check below.
            PlayerLoop.Run(0.5f);
            // The layer closes once the save is written, back to the pause menu.
            Assert.Same(gui.pausePanel, gui.CurrentLayer);
            return saved;
        }

        [Fact]
        public void SavingFromThePauseMenuWritesANewSaveWithItsNameAndCharacter()
        {
            PlayAndSave("Before the gate");
            // The save is a file named after the save name with .sav, under Saves in this test's
            // data folder.
            Assert.True(File.Exists(Path.Combine(dataPath, "Saves", "Before the gate.sav")));
            SaveHead head = GlobalSaveManager.Instance.GetSaveHead("Before the gate");
            Assert.False(head.error);
            Assert.Equal("Before the gate", head.saveName);
            Assert.Equal(PlayerCharacter.instance.characterData.CharName, head.characterName);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheMainMenuContinuesTheRecentSaveAndItsLoadListLoadsTheChosenOne()
        {
            // Continue is expected to load the most recent save, the one just made.
            Vector3 saved = PlayAndSave("Before the gate");
            Program.Run("click Quit");
            Program.Run("click QuitToMenu");
            PlayerLoop.Run(1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Program.Run("click Continue");
            PlayerLoop.Run(2f);
            Assert.Equal("world_Garrato", SceneManager.GetActiveScene().name);
            Assert.True(Vector3.Distance(saved, PlayerCharacter.instance.transform.position) < 0.1f);

            // After a load the pause menu is closed, so Escape opens it before Quit; PlayAndSave
            // had left it open.
            Program.Run("press Escape");
            Program.Run("click Quit");
            Program.Run("click QuitToMenu");
            PlayerLoop.Run(1f);
            Program.Run("click Load");
            MenuGUIManager menu = UnityEngine.Object.FindObjectOfType<MenuGUIManager>();
            Assert.Same(menu.loadGameLayer, menu.CurrentLayer);
            // A new game writes its autosaves as well (the one before character creation and the created character's), listed after the newer save.
            SaveFileUI[] rows = menu.loadGameLayer.saveList.GetComponentsInChildren<SaveFileUI>();
            // Rows list newest first: the manual save, then the two autosaves; a row's first text
            // is its name.
            Assert.Equal(new[] { "Before the gate", "Autosave", "Autosave" }, rows.Select(r => r.GetComponentsInChildren<TMPro.TMP_Text>()[0].text));
            // SaveFile(Clone) is the name Unity gives an instantiated prefab, and the restored
            // position shows that the manual save was the one loaded.
            Program.Run("click SaveFile(Clone)");
            PlayerLoop.Run(2f);
            Assert.Equal("world_Garrato", SceneManager.GetActiveScene().name);
            Assert.True(Vector3.Distance(saved, PlayerCharacter.instance.transform.position) < 0.1f);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheDeathScreenLoadsTheLastSave()
        {
            Vector3 saved = PlayAndSave("Before the gate");
            // Escape closes the pause menu left open by PlayAndSave, and walking back moves the
            // player off the saved spot, so the load has something to undo.
            Program.Run("press Escape");
            Program.Run("hold S 0.5");
            PlayerCharacter player = PlayerCharacter.instance;
            // Four times the maximum health kills the player, which brings up the death layer.
            player.Stats.Damage(player.Stats.health.MaximumValue.Value * 4, new DamageContext(player) { criticalHitChanceMultiplier = -1 });
            Assert.True(player.Dead);
            GameGUIManager gui = GarratoGame.instance.gameUI;
            Assert.Same(gui.deathLayer, gui.CurrentLayer);
            // The newest save is the manual one, so after the load the player is alive again at
            // the saved spot.
            Program.Run("click LoadLastCheckpoint");
            PlayerLoop.Run(2f);
            Assert.False(PlayerCharacter.instance.Dead);
            Assert.True(Vector3.Distance(saved, PlayerCharacter.instance.transform.position) < 0.1f);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheRetroPromptAnsweredOnceIsNotAskedOnTheNextBoot()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(3f);
            // The first boot of a fresh data folder opens on the retro mode prompt within 3 s.
            Assert.IsType<RetroModeUILayer>(UnityEngine.Object.FindObjectOfType<MenuGUIManager>().CurrentLayer);
            Program.Run("click Apply");
            Program.Run("click Quit");
            // Quit from the menu sets both Application.isQuitting and
            // WorldSingletonManager.IsQuitting.
            Assert.True(Application.isQuitting);
            Assert.True(WorldSingletonManager.IsQuitting);
            // The next boot of the same data folder.
            GameContent.Start(dataPath);
            PlayerLoop.Run(3f);
            // With the prompt answered, the second boot opens on the main menu.
            Assert.IsType<MainMenuUI>(UnityEngine.Object.FindObjectOfType<MenuGUIManager>().CurrentLayer);
            NoErrors();
        }
    }
}
