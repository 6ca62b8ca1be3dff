using System;
using System.IO;
using Garrato.Player;
using Garrato.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class PlayerStartTests : GameTest
    {
        [Fact]
        public void BootsToTheMainMenuAndPlaysANewGame()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            MenuGUIManager menu = UnityEngine.Object.FindObjectOfType<MenuGUIManager>();
            Assert.IsType<MainMenuUI>(menu.CurrentLayer);
            Assert.True(menu.menuLayer.isOpen);

            Program.Run("click Play");
            PlayerLoop.Run(1f);
            Assert.Equal("world_Garrato", SceneManager.GetActiveScene().name);
            Assert.NotNull(GarratoGame.instance);
            Assert.IsType<GameHUD>(GarratoGame.instance.gameUI.CurrentLayer);
            // The player's object is made from the prefab by its record's Spawn.
            PlayerCharacter player = UnityEngine.Object.FindObjectOfType<PlayerCharacter>();
            Assert.NotNull(player);
            Assert.Equal("world_Garrato", player.gameObject.scene.name);
            // The spawn finished: the game knows its player.
            Assert.Same(player, PlayerCharacter.instance);
            // The world streamed its map and cell, the load screen closed and gravity is back: the player stands on the cell's ground (top at y = 0).
            Assert.Equal(GarratoGame.gravity, Physics.gravity);
            Assert.True(player.Navigator.IsGrounded);
            Assert.InRange(player.transform.position.y, 0f, 0.1f);

            // Holding the forward key moves the player along its forward axis through its PlayerController.
            Vector3 start = player.transform.position;
            Program.Run("hold W 1");
            Vector3 moved = player.transform.position - start;
            Assert.True(Vector3.Dot(moved, player.transform.forward) > 1f, "player did not move forward: " + moved);
        }
    }
}
