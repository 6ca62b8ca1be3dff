/*
 * Checks that GlobalSaveManager reads save heads back and writes, reads and loads whole games, and
 * that BugReporter writes one file per report. The first test builds save files by hand: a
 * serialized SaveHead joined to a three-byte body. A save runs asynchronously: its callback fires
 * only once PlayerLoop.Run has advanced the game. All files go under the dataPath that GameTest
 * provides.
 */
using System;
using System.IO;
using Garrato.Player;
using Garrato.Sky;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class SaveTests : GameTest
    {

        /// <summary>
        /// Writes dataPath/Saves/fileName.sav as a serialized head joined to a three-byte state
        /// chunk, so a test can make a current or an old file by picking saveVersion.
        /// </summary>
        private void WriteSaveFile(string fileName, int saveVersion)
        {
            SaveHead head = new SaveHead
            {
                saveVersion = saveVersion, saveName = "Quicksave", characterName = "Ria", characterLevel = 4,
                saveTime = 1700000000, screenshot = new Texture2D(4, 2)
            };
            Directory.CreateDirectory(Path.Combine(dataPath, "Saves"));
            byte[] state = { 1, 2, 3 };
            File.WriteAllBytes(Path.Combine(dataPath, "Saves", fileName + ".sav"), SaveHead.CombineChunks(head.Serialize(), state));
        }

        [Fact]
        public void SaveHeadsAreReadBackAndOldOrBrokenFilesAreMarked()
        {
            // The loop is reset and the persistent data path is set before
            // GlobalSaveManager.Instance is taken, so the manager reads the folder that
            // WriteSaveFile fills.
            PlayerLoop.Reset();
            App.persistentDataPath = dataPath;
            GlobalSaveManager saves = GlobalSaveManager.Instance;

            WriteSaveFile("backup_2", 4);
            SaveHead head = saves.GetSaveHead("backup_2");
            Assert.False(head.error);
            // The name read back is not the name written: for the file backup_2 the head reports
            // "Quicksave (2)".
            Assert.Equal("Quicksave (2)", head.saveName);
            Assert.Equal("Ria", head.characterName);
            Assert.Equal(4, head.characterLevel);
            Assert.Equal(1700000000, head.saveTime);
            Assert.Equal(4, head.screenshot.width);
            // The head's length is the file's size less the three state bytes written after it.
            Assert.Equal(new FileInfo(Path.Combine(dataPath, "Saves", "backup_2.sav")).Length - 3, head.length);
            // Its body is no compressed state: reading it gives nothing, so a load moves on to an older save.
            Assert.Null(saves.ReadSaveFile("backup_2"));

            WriteSaveFile("old", 2);
            Assert.True(saves.GetSaveHead("old").oldVersion);
            // A file that does not exist gives a head with error set instead of throwing, and its
            // body reads as null.
            Assert.True(saves.GetSaveHead("missing").error);
            Assert.Null(saves.ReadSaveFile("missing"));
        }

        [Fact]
        public void APlayedGameIsSavedAndLoadedBack()
        {
            Play();
            Program.Run("hold W 1");
            Vector3 savedPosition = PlayerCharacter.instance.transform.position;

            bool saved = false;
            // The callback sets saved only after the loop has run, so the assertion shows the save
            // finished within 0.5 s.
            GlobalSaveManager.Instance.SaveGameAsync("slot1", "Before the gate", false, false, () => saved = true);
            PlayerLoop.Run(0.5f);
            Assert.True(saved);
            SaveHead head = GlobalSaveManager.Instance.GetSaveHead("slot1");
            Assert.False(head.error);
            Assert.Equal("Before the gate", head.saveName);
            Assert.NotNull(GlobalSaveManager.Instance.ReadSaveFile("slot1"));

            // The walk backwards after saving gives the load something to undo; the distance check
            // shows the saved position came back within 0.1.
            Program.Run("hold S 0.5");
            Assert.True(GlobalSaveManager.Instance.LoadGame("slot1"));
            PlayerLoop.Run(1f);
            Assert.Equal("world_Garrato", SceneManager.GetActiveScene().name);
            Assert.True(Vector3.Distance(savedPosition, PlayerCharacter.instance.transform.position) < 0.1f);

            // With the weather stopped, the game still saves.
            WeatherManager.instance.StopCurrentWeather(0.5f);
            PlayerLoop.Run(1f);
            Assert.Null(WeatherManager.instance.GetCurrentWeather());
            saved = false;
            GlobalSaveManager.Instance.SaveGameAsync("slot2", "No weather", false, false, () => saved = true);
            PlayerLoop.Run(0.5f);
            Assert.True(saved);
            Assert.False(GlobalSaveManager.Instance.GetSaveHead("slot2").error);
        }

        [Fact]
        public void EachBugReportIsAFileOfItsOwnAndHoldsThePlayersLog()
        {
            Play();
            // SaveReportFile returns the report and its file path; two calls in a row must give
            // two different paths and two files in Reports.
            var (report, first) = BugReporter.SaveReportFile("stuck", "in a wall");
            string second = BugReporter.SaveReportFile("stuck again", "").filePath;
            // The player's log so far: from the boot's Steam failure to the new game's autosave.
            Assert.Contains("Failed to intialize Steam Client", report.logDump);
            Assert.Contains("autosave_Tester.sav", report.logDump);
            Assert.NotEqual(first, second);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(dataPath, "Reports")).Length);
            NoErrors();
        }
    }
}
