using System;
using System.IO;
using Garrato.Player;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class SettingsTests : IDisposable
    {
        readonly string dataPath = Path.Combine(Path.GetTempPath(), "garrato-settings-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void SavedGameSettingsAreReadBackOnTheNextBoot()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            GarratoSettings.currentGameSettings.mouseSensitivity = 3.5f;
            GarratoSettings.currentGameSettings.militaryTime = true;
            GarratoSettings.SaveGameSettings();

            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Assert.Equal(3.5f, GarratoSettings.currentGameSettings.mouseSensitivity);
            Assert.True(GarratoSettings.currentGameSettings.militaryTime);
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Assets.Clear();
            Scenes.Clear();
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
