/*
 * Handles the main menu buttons: new game, continue, load, fast play, options, credits and quit.
 * Start asks the save manager for the most recent save header and hides continue and load when
 * none is found. The continue and fast-play paths go through LoadScreenUI.OnSwitchFromMenu, which
 * covers the screen before the game starts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class MainMenuUI : LayerUI
    {
        public Button continueButton;
        public Button loadButton;
        public Button fastPlayButton;

        bool enableContinue = true;
        bool enableLoad = true;

        SaveHead continueSave;

        public void Start()
        {
            // One failed lookup turns off both buttons, since without any readable recent save
            // there is nothing to continue or load.
            if (!MonoBehaviourSingleton<GlobalSaveManager>.Instance.GetRecentHead(out continueSave, null))
            {
                enableContinue = false;
                if (continueButton != null)
                    continueButton.gameObject.SetActive(false);
                enableLoad = false;
                if (loadButton != null)
                    loadButton.gameObject.SetActive(false);
            }

            // The fast-play entry is visible only in debug builds.
            fastPlayButton.gameObject.SetActive(Debug.isDebugBuild);
        }

        /// <summary>
        /// Unlike the other start paths, a new game starts the load screen and calls PlayGame at
        /// once, without waiting for the fade to finish.
        /// </summary>
        public void OnPlay()
        {
            AutoSaver.SaveImmediately = true;
            LoadScreenUI.instance.OnMainLoadStart();
            GarratoMaster.PlayGame();
        }

        public void OnFastPlay()
        {
            ((MenuGUIManager)Manager).fastPlayLayer.OpenLayer();
        }

        public void OnFastPlaySelectFullStats(CharacterData characterData)
        {
            AutoSaver.SaveImmediately = true;
            PlayerCharacter.debugFillStats = true;
            // debugFillStats is set before the switch, so the character created after the fade
            // starts with filled stats.
            LoadScreenUI.instance.OnSwitchFromMenu(delegate { GarratoMaster.PlayGame(characterData); });
        }
        public void OnFastPlaySelect(CharacterData characterData)
        {
            AutoSaver.SaveImmediately = true;
            LoadScreenUI.instance.OnSwitchFromMenu(delegate { GarratoMaster.PlayGame(characterData); });

        }

        public void OnQuickLoad()
        {
            // When Start disabled continue, continueSave holds no usable header, so the press is
            // ignored.
            if (enableContinue)
            {
                LoadScreenUI.instance.OnSwitchFromMenu(delegate
                {
                    MonoBehaviourSingleton<GlobalSaveManager>.Instance.LoadGame(continueSave.fileName);
                });
            }
        }

        public void OnLoadGame()
        {
            ((MenuGUIManager)Manager).loadGameLayer.OpenLayer();
        }

        public void OnOptions()
        {
            ((MenuGUIManager)Manager).optionsLayer.OpenLayer();
        }

        public void OnCredits()
        {
            ((MenuGUIManager)Manager).creditsLayer.OpenLayer();
        }

        public override bool EnableBlurEffect()
        {
            return false;
        }

        public override PauseType PausesGame()
        {
            return PauseType.LockOnly;
        }

        public void Quit()
        {
            // In the editor the button does nothing.
            if(!Application.isEditor)
                Application.Quit();
        }
    }
}
