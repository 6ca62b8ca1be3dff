/*
 * In-game rest menu layer. On enable it allows loading only when a save file exists and, if a
 * depth-of-field helper is assigned, focuses it on the player's eyes. On disable it turns that
 * effect off. Closing the layer for real, not just hiding it, ends the player's rest; the buttons
 * open the save or load panel or stop resting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class RestUILayer : LayerUI
    {
        [SerializeField]
        Button loadButton;
        [SerializeField]
        DOFFocus dofFocus;

        private void OnEnable()
        {
            // Set each time the layer becomes active, so a save made meanwhile enables the button
            // the next time it opens.
            loadButton.interactable = MonoBehaviourSingleton<GlobalSaveManager>.Instance.HasSaveFile();
            if (dofFocus != null)
            {
                dofFocus.EnableEffect();
                // Focus is taken from the player's eye position once, when the layer is enabled.
                dofFocus.SetFocus(PlayerCharacter.instance.EyePosition);
            }
        }

        private void OnDisable()
        {
            if (dofFocus != null)
            {
                dofFocus.DisableEffect();
            }
        }

        public override void OnClose(bool hidden)
        {
            base.OnClose(hidden);
            // A hidden close leaves the player resting so the layer can come back; only a real
            // close stops the rest.
            if (!hidden)
            {
                if (PlayerCharacter.instance.IsResting)
                {
                    PlayerCharacter.instance.StopResting();
                }
            }
        }

        public void ButtonCloseResting()
        {
            PlayerCharacter.instance.StopResting();
        }

        public void ButtonSaveGame() {
            GarratoGame.instance.gameUI.saveGamePanel.OpenLayer();
        }

        public void ButtonLoadGame()
        {
            GarratoGame.instance.gameUI.loadGamePanel.OpenLayer();
        }

        public override bool EnableBlurEffect()
        {
            return false;
        }

        public override PauseType PausesGame()
        {
            return PauseType.LockOnly;
        }
    }
}
