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

        [Fact]
        public void ThePlayerClimbsALadderAtHalfItsWalkingSpeed()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Program.Run("click Play");
            PlayerLoop.Run(1f);
            PlayerCharacter player = PlayerCharacter.instance;
            // A ladder 10 m high, 1 m in front of the player, facing it.
            GameObject ladder = new GameObject("Ladder");
            ladder.transform.position = player.transform.position + player.transform.forward;
            ladder.transform.rotation = player.transform.rotation;
            ladder.AddComponent<BoxCollider>().size = new Vector3(1, 20, 0.2f);
            Ladder rungs = ladder.AddComponent<Ladder>();
            CombatTests.Set(rungs, "topLocation", new Vector3(0, 10, 0));
            Program.Run("press E");
            Assert.True(player.IsClimbing);

            float start = player.transform.position.y;
            float speed = player.Stats.GetMovementSpeed(true);
            Program.Run("hold W 1");
            Assert.Equal(0.5f * speed, player.transform.position.y - start, 1);
            NoErrors();
        }
    }
}
