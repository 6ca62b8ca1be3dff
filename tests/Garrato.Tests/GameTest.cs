using System;
using System.Collections.Generic;
using System.IO;
using Garrato.Player;
using Garrato.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    /// <summary>
    /// A test that runs the game in a data folder of its own. It records the errors the game logs,
    /// and afterwards clears the engine, the start's scenes and assets, and the folder.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "garrato-" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> errors = new List<string>();

        protected GameTest()
        {
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            // Steam never runs here: its failed start is logged at each boot.
            if (message.StartsWith("Failed to intialize Steam Client")) return;
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                errors.Add(message + "\n" + stackTrace);
        }

        /// <summary>Starts a new game from the main menu as a new player does: Play, then character creation's Create with a name.</summary>
        protected static void PlayNewGame()
        {
            Program.Run("click Play");
            PlayerLoop.Run(1f);
            GarratoGame.instance.gameUI.characterCreationPanel.GetComponentInChildren<TMPro.TMP_InputField>().text = "Tester";
            Program.Run("click Create");
            PlayerLoop.Run(1f);
        }

        /// <summary>Boots the start in this test's data folder and starts a new game; returns the spawned player.</summary>
        protected PlayerCharacter Play()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            PlayNewGame();
            return PlayerCharacter.instance;
        }

        /// <summary>Starts a new game as <see cref="Play"/> does; returns the game's UI.</summary>
        protected GameGUIManager PlayUI()
        {
            Play();
            return GarratoGame.instance.gameUI;
        }

        protected void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            PlayerLoop.Reset();
            Assets.Clear();
            Scenes.Clear();
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
