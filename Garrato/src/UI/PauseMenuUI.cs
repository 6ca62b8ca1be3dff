/*
 * Pause menu layer whose button handlers open other panels owned by the GameGUIManager, switch to
 * the free camera, or quit. On each enable it makes saving and photo mode non-interactable while
 * the dialog panel is on the layer stack. It also resets the two-step quit controls so the quit
 * button shows and quitGroup is hidden. PausesGame reports Pause for this layer.
 */
using Garrato;
using Garrato.Item;
using TMPro;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Garrato.Questing;
using Garrato.UI;
using Garrato.Utility;

namespace Garrato.UI
{
    public class PauseMenuUI : LayerUI
    {
        /// <summary>
        /// Narrows the base Manager to GameGUIManager; the cast throws if the layer belongs to a
        /// manager of another type.
        /// </summary>
        public GameGUIManager Manager => (GameGUIManager) base.Manager;
        [SerializeField] private Button resumeButton;
        [SerializeField] private Button saveButton;
        [SerializeField] private Button photoButton;
        [SerializeField] private Button loadButton;
        [SerializeField] private Button optionsButton;
        [SerializeField] private Button quitButton;

        [SerializeField] private GameObject quitGroup;

        public void OnResume()
        {
            CloseLayer();
        }

        public void OnEnable()
        {
            bool allowSaving = !Manager.LayerStack.Contains(Manager.dialogPanel);
            saveButton.interactable = allowSaving;
            photoButton.interactable = allowSaving;
            quitGroup.SetActive(false);
            quitButton.gameObject.SetActive(true);
        }

        public void OnPhotoMode()
        {
            GarratoGame.instance.EnableFreeCamera(true);
        }

        public void OnSave()
        {
            Manager.saveGamePanel.OpenLayer();
        }

        public void OnLoad()
        {
            Manager.loadGamePanel.OpenLayer();
        }

        public void OnOptions()
        {
            Manager.optionsPanel.OpenLayer();
        }

        public void OnQuit()
        {
            // First step of quitting: shows quitGroup in place of the quit button until the next
            // OnEnable restores the original state.
            quitGroup.SetActive(true);
            quitButton.gameObject.SetActive(false);
        }

        public void OnQuitToMenu()
        {
            GarratoMaster.PlayMainMenu();
        }

        public void OnQuitToDesktop()
        {
            // Restores the normal time scale and physics step before exiting; in the editor
            // Application.Quit is skipped, so only these two resets take effect.
            Time.timeScale = 1;
            Time.fixedDeltaTime = GarratoMaster.fixedDeltaTime;
            if (!Application.isEditor)
            {
                Application.Quit();
            }
        }



        public override LayerUI.PauseType PausesGame() { return PauseType.Pause; }
    }

    
}
