/*
 * Pause-layer options menu that hosts four subpanels and coordinates them. OnOpen points the
 * working settings at GarratoSettings' current objects, snapshots a copy of the game settings for
 * Cancel, redraws the panels and shows the game panel, with isModifyingVisual set so that
 * callbacks fired by those redraws are ignored. Any user edit runs OnModify on every panel, swaps
 * Close for Cancel and enables Apply. Apply lets only panels opened this session write their
 * controls, then pushes and saves both settings objects. Cancel restores the snapshot and closes
 * the layer.
 */
using Garrato.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI {
    public class OptionsMenuUI : LayerUI {
        [Header("Panels")]
        public OptionsGamePanel gamePanel;
        public OptionsMenuSubpanel controlsPanel;
        public OptionsScreenPanel screenPanel;
        public OptionsGraphicPanel graphicsPanel;
        public Button closeButton;
        public Button cancelButton;
        public Button applyButton;

        [System.NonSerialized] public GraphicSettings currentGraphicSettings;
        [System.NonSerialized] public GameSettings currentGameSettings;
        /// <summary>
        /// While true, OnModify and OnGraphicOptionModify return at once. It is set around every
        /// programmatic redraw.
        /// </summary>
        [System.NonSerialized] public bool isModifyingVisual;
        [System.NonSerialized] public GameSettings cachedGameSettings;

        private OptionsMenuSubpanel currentPanel;

        public override void OnOpen() {
            base.OnOpen();
            currentGameSettings = GarratoSettings.currentGameSettings;
            currentGraphicSettings = GarratoSettings.currentGraphicsSettings;
            cachedGameSettings = GarratoSettings.currentGameSettings.Copy();

            applyButton.interactable = false;

            isModifyingVisual = true;

            // Cleared so that Apply reads controls only from panels shown since this open.
            gamePanel.hasOpened = false;
            controlsPanel.hasOpened = false;
            screenPanel.hasOpened = false;
            graphicsPanel.hasOpened = false;

            controlsPanel.UpdateVisual();
            screenPanel.UpdateVisual();
            graphicsPanel.UpdateVisual();

            ShowPanel(gamePanel);

            isModifyingVisual = false;

            closeButton.gameObject.SetActive(true);
            cancelButton.gameObject.SetActive(false);
        }

        private void ShowPanel(OptionsMenuSubpanel panel) {
            gamePanel.gameObject.SetActive(false);
            controlsPanel.gameObject.SetActive(false);
            screenPanel.gameObject.SetActive(false);
            graphicsPanel.gameObject.SetActive(false);

            panel.gameObject.SetActive(true);
            // OnOpen runs before UpdateVisual, so panels that rebuild their dropdowns in OnOpen
            // have options before values are set.
            panel.OnOpen();
            panel.hasOpened = true;

            isModifyingVisual = true;
            panel.UpdateVisual();
            isModifyingVisual = false;

            currentPanel = panel;
        }

        public void OnGameButton() {
            ShowPanel(gamePanel);
        }

        public void OnControlButton() {
            ShowPanel(controlsPanel);
        }

        public void OnScreenButton() {
            ShowPanel(screenPanel);
        }

        public void OnGraphicButton() {
            ShowPanel(graphicsPanel);
        }

        public void OnGraphicOptionModify() {
            if (isModifyingVisual)
                return;

            OnModify();

            // Runs after the panels' OnModify, and moves the graphics level dropdown to Custom.
            graphicsPanel.OnGraphicOptionsModify();
        }

        public void OnModify() {
            if (isModifyingVisual)
                return;

            gamePanel.OnModify();
            controlsPanel.OnModify();
            screenPanel.OnModify();
            graphicsPanel.OnModify();

            OnModifyNoRedraw();
        }

        public void OnModifyNoRedraw() {
            closeButton.gameObject.SetActive(false);
            cancelButton.gameObject.SetActive(true);
            applyButton.interactable = true;
        }

        public void OnApply() {
            // Panels not opened this session are skipped, so their untouched controls do not
            // overwrite settings.
            if (gamePanel.hasOpened)
                gamePanel.OnApply();
            if (controlsPanel.hasOpened)
                controlsPanel.OnApply();
            if (screenPanel.hasOpened)
                screenPanel.OnApply();
            if (graphicsPanel.hasOpened)
                graphicsPanel.OnApply();

            GarratoSettings.UpdateSettings(currentGameSettings, currentGraphicSettings, currentGameSettings.currentGraphicsSettingLevel);
            // Takes a new snapshot, so a later Cancel reverts only to this applied state.
            cachedGameSettings = currentGameSettings.Copy();
            GarratoSettings.SaveGameSettings();
            GarratoSettings.SaveGraphicSettings();

            applyButton.interactable = false;
            closeButton.gameObject.SetActive(true);
            cancelButton.gameObject.SetActive(false);
        }

        public void OnCancel() {
            applyButton.interactable = false;

            gamePanel.OnCancel();
            controlsPanel.OnCancel();
            screenPanel.OnCancel();
            graphicsPanel.OnCancel();

            // Only the game settings snapshot is passed back; no copy of the graphic settings is
            // kept.
            GarratoSettings.UpdateSettings(cachedGameSettings);

            CloseLayer();
        }

        public override PauseType PausesGame() { return PauseType.Pause; }
    }
}
