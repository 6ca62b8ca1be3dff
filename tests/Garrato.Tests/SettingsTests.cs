using System;
using System.IO;
using Garrato.Player;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class SettingsTests : GameTest
    {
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
    }
}
