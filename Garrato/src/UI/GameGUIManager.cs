/*
 * Game-scene layer manager that keeps the HUD as the fallback layer, refreshes the on-screen
 * keybind hints on each open, and blocks hotkeys while there is no living player. Closing the last
 * layer reopens the HUD. A stack reset does not, because the reset closes layers with hidden set.
 */
using System.Collections.Generic;
using Garrato.Item;
using Garrato.Utility;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato.UI
{
    /// <summary>
    /// Holds each UI panel.
    /// </summary>
    public class GameGUIManager : GUIManager
    {
        [Header("Sounds")]
        public RaltadexAudioClip onAddMoneySound;
        public RaltadexAudioClip failMessageSound;
        public RaltadexAudioClip successMessageSound;
        
        [Header("UILayers")]
        public GameHUD hudLayer;
        public DuelInventoryUI duelInventoryUI;
        public DialogUI dialogPanel;
        public PauseMenuUI pausePanel;
        public OptionsMenuUI optionsPanel;
        public MerchantInventoryUI merchantInventoryPanel;
        public TrainLayerUI trainPanel;
        public LoadGameUILayer loadGamePanel;
        public SaveGameUILayer saveGamePanel;
        public ReadNoteUILayer readNoteLayer;
        public LayerUI restPanel;
        public FreeCameraLayerUI freeCameraLayer;
        public FastTravelUILayer fastTravelLayer;
        public DeathUILayer deathLayer;
        public Debugging.DearDebuggingScreenUI debugToolsScreen;
        public LevelUpUILayer levelUpLayer;
        public CharacterCreateUILayer characterCreationPanel;
        
        [Header("Other")]
        public LoadScreenUI loadScreen;
        public FadingScreenUI fadingScreen;
        public Transform inGameUI;
        
        public LayerKeybindUI keybindUI;

        public CanvasGroup canvasGroup;
        /// <summary>
        /// The load screen is switched on at start; the HUD opens only if no layer was opened
        /// before Start.
        /// </summary>
        protected void Start()
        {
            loadScreen.gameObject.SetActive(true);

            if (CurrentLayer == null)
            {
                OpenLayer(hudLayer);
            }
        }

        public override void OpenLayer(LayerUI layer, bool resetStack = false)
        {
            base.OpenLayer(layer, resetStack);
            
            // This runs after the base method, so for a null layer the hints are emptied even
            // though nothing was pushed.
            if (keybindUI != null)
            {
                if (layer != null)
                {
                    keybindUI.SetKeybinds(layer.GetVisibleKeybinds());
                }
                else
                {
                    keybindUI.SetKeybinds(new List<LayerUI.LayerKeybind>());
                }
            }
        }

        public void FadeInToBlack(float speed = -1)
        {
            fadingScreen.FadeIn(speed);
        }

        public void FadeOutFromBlack(float speed = -1)
        {
            fadingScreen.FadeOut(speed);
        }

        protected override bool CanTriggerKeyboundLayer()
        {
            // Unlike the base check, a missing player also blocks all hotkeys, escape included.
            if (PlayerCharacter.instance == null || PlayerCharacter.instance.Dead)
            {
                return false;
            }
            
            
            return base.CanTriggerKeyboundLayer();
        }

        /// <summary>
        /// HUD, free camera and character creation count as base layers for entries flagged
        /// onlyActivateOnBaseLayer.
        /// </summary>
        public override bool BaseLayerOpen()
        {
            return CurrentLayer == hudLayer || CurrentLayer == freeCameraLayer || CurrentLayer == characterCreationPanel;
        }

        protected override void CloseLayerInternal(LayerUI layer, bool hidden)
        {
            base.CloseLayerInternal(layer, hidden);
            // Only a plain close that empties the stack brings back the HUD; ClearLayerStack
            // passes hidden true, so resetting the stack inside OpenLayer leaves room for the
            // layer being opened. CloseLayer then goes on to show the reopened HUD as the current
            // layer.
            if (layerStack.Count == 0 && !hidden)
            {
                OpenLayer(hudLayer);
            }
        }
    }
}
