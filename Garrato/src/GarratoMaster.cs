/*
 * Persistent singleton that loads settings, build info and build settings when it wakes, and
 * offers static entry points for switching scenes. Each entry point resets the master record table
 * and raises WorldManager.isReloading before loading a scene. Each also records what the world
 * scene should start from: stage mode, a creation selection, existing character data or a saved
 * state. Listeners to OnActiveSceneChange are told before most of these switches. Members marked
 * ClearOnReload are reset by the reload scanner.
 */
using System;
using Garrato;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garrato
{
    [ScanClassForReload]
    public class GarratoMaster : MonoBehaviourSingleton<GarratoMaster>
    {
        public delegate void BasicAction();
        [ClearOnReload]
        public static event BasicAction OnActiveSceneChange;

        [NonSerialized] public bool stageMode;
        [NonSerialized] public bool fastPlay;
        [NonSerialized] public CharacterData initialPlayerCharacterData;
        [NonSerialized] public UI.PlayerCreationSelection initialCreationPlayerData;
        [NonSerialized] public BuildInfo buildInfo;
        [NonSerialized] public BuildSettingsFile buildSettings;

        /// <summary>
        /// Equals 1/60 of a second, or 60 physics steps per second; PlayMainMenu and
        /// TriggerOnActiveSceneChange restore Time.fixedDeltaTime to it.
        /// </summary>
        public static float fixedDeltaTime = 0.016666668f;

        [ClearOnReload]
        static bool IsShowcaseMode = false;

        protected override void SingletonAwakened()
        {
            GarratoSettings.LoadAllSettingsFromFile();
            buildInfo = BuildInfo.ReadBuildInfoFromFile();
            buildSettings = BuildSettingsFile.ReadBuildSettingsFromFile();
        }

        public void EnableShowcaseMode()
        {
            IsShowcaseMode = true;
        }

        /// <summary>
        /// In the editor the answer is the static flag set by EnableShowcaseMode. In builds it
        /// comes from the build settings file, which is read here if SingletonAwakened has not
        /// loaded it yet.
        /// </summary>
        public bool IsInShowcaseMode()
        {
            if (Application.isEditor)
            {
                return IsShowcaseMode;
            }
            
            if (buildSettings == null)
            {
                buildSettings = BuildSettingsFile.ReadBuildSettingsFromFile();
            }

            return buildSettings.showcaseMode;
        }

        /// <summary>
        /// Unlike the PlayGame overloads, this loads the world additively on top of the current
        /// scene, and does not clean up listeners or raise OnActiveSceneChange.
        /// </summary>
        public static void PlayGame_StageMode(GarratoState gameState = null)
        {
            MonoBehaviourSingleton<GarratoMaster>.Instance.stageMode = true;
            MonoBehaviourSingleton<GlobalSaveManager>.Instance.statePreparedToLoad = gameState;
            GarratoMasterData.Instance.worldData.masterRecordTable.ResetTable();
            WorldManager.isReloading = true;
            SceneManager.LoadScene("world_Garrato", LoadSceneMode.Additive);
        }

        public static void PlayMainMenu()
        {
            // This is the only entry point that checks the table for null before resetting it.
            if (GarratoMasterData.Instance.worldData.masterRecordTable != null)
            {
                GarratoMasterData.Instance.worldData.masterRecordTable.ResetTable();
            }

            OnActiveSceneChange?.Invoke();
            // Time scale and fixed step are reset so that a paused or altered simulation does not
            // carry into the menu.
            Time.timeScale = 1;
            Time.fixedDeltaTime = fixedDeltaTime;
            WorldManager.isReloading = true;

            // The static flag is read directly here, so in builds the menu choice does not consult
            // the build settings file that IsInShowcaseMode uses.
            if (IsShowcaseMode)
            {
                SceneManager.LoadScene("MainMenuShowcase");    
            }
            else
            {
                SceneManager.LoadScene("MainMenu");
            }
        }

        /// <summary>
        /// Starts the world from a character-creation selection and clears any save state prepared
        /// to load.
        /// </summary>
        public static void PlayGame(UI.PlayerCreationSelection playerCreationData)
        {
            MessagingSystem.CleanupListeners();
            OnActiveSceneChange?.Invoke();
            MonoBehaviourSingleton<GarratoMaster>.Instance.stageMode = false;
            GarratoMasterData.Instance.worldData.masterRecordTable.ResetTable();
            MonoBehaviourSingleton<GlobalSaveManager>.Instance.statePreparedToLoad = null;
            MonoBehaviourSingleton<GarratoMaster>.Instance.initialCreationPlayerData = playerCreationData;
            WorldManager.isReloading = true;
            SceneManager.LoadScene("world_Garrato");
        }

        /// <summary>
        /// Starts the world from ready character data and clears any save state prepared to load.
        /// </summary>
        public static void PlayGame(CharacterData playerData)
        {
            MessagingSystem.CleanupListeners();
            OnActiveSceneChange?.Invoke();
            MonoBehaviourSingleton<GarratoMaster>.Instance.stageMode = false;
            GarratoMasterData.Instance.worldData.masterRecordTable.ResetTable();
            MonoBehaviourSingleton<GlobalSaveManager>.Instance.statePreparedToLoad = null;
            MonoBehaviourSingleton<GarratoMaster>.Instance.initialPlayerCharacterData = playerData;
            WorldManager.isReloading = true;
            SceneManager.LoadScene("world_Garrato");
        }

        /// <summary>
        /// Starts the world from a saved state, or from a null one, and clears
        /// initialPlayerCharacterData.
        /// </summary>
        public static void PlayGame(GarratoState gameState = null)
        {
            MessagingSystem.CleanupListeners();
            OnActiveSceneChange?.Invoke();
            MonoBehaviourSingleton<GarratoMaster>.Instance.stageMode = false;
            MonoBehaviourSingleton<GlobalSaveManager>.Instance.statePreparedToLoad = gameState;
            MonoBehaviourSingleton<GarratoMaster>.Instance.initialPlayerCharacterData = null;
            GarratoMasterData.Instance.worldData.masterRecordTable.ResetTable();
            WorldManager.isReloading = true;
            SceneManager.LoadScene("world_Garrato");
        }

        /// <summary>
        /// Runs the same notification and time reset as PlayMainMenu but loads no scene, leaving
        /// that to the caller.
        /// </summary>
        public static void TriggerOnActiveSceneChange()
        {
            OnActiveSceneChange?.Invoke();
            Time.timeScale = 1;
            Time.fixedDeltaTime = fixedDeltaTime;
            WorldManager.isReloading = true;
        }
    }
}
