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
    public class UITests : IDisposable
    {
        readonly string dataPath = Path.Combine(Path.GetTempPath(), "garrato-ui-" + Guid.NewGuid().ToString("N"));
        readonly List<string> errors = new List<string>();

        public UITests()
        {
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                errors.Add(message + "\n" + stackTrace);
        }

        GameGUIManager Play()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Program.Run("click Play");
            PlayerLoop.Run(1f);
            GameGUIManager gui = GarratoGame.instance.gameUI;
            Assert.IsType<GameHUD>(gui.CurrentLayer);
            return gui;
        }

        [Fact]
        public void EscapeOpensThePauseMenuAndPausesEscapeAgainResumesAndQuitGoesToTheMainMenu()
        {
            GameGUIManager gui = Play();
            Program.Run("press Escape");
            Assert.Same(gui.pausePanel, gui.CurrentLayer);
            Assert.True(gui.pausePanel.gameObject.activeSelf);
            Assert.True(GarratoGame.instance.isPaused);
            Assert.Equal(0f, Time.timeScale);

            Program.Run("press Escape");
            Assert.IsType<GameHUD>(gui.CurrentLayer);
            Assert.False(gui.pausePanel.isOpen);
            Assert.False(GarratoGame.instance.isPaused);
            Assert.Equal(1f, Time.timeScale);

            // Resume closes it as well; Quit asks, and "to menu" loads the main menu.
            Program.Run("press Escape");
            Program.Run("click Resume");
            Assert.IsType<GameHUD>(gui.CurrentLayer);
            Assert.False(GarratoGame.instance.isPaused);
            Program.Run("press Escape");
            Program.Run("click Quit");
            Program.Run("click QuitToMenu");
            PlayerLoop.Run(1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(errors);
        }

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
