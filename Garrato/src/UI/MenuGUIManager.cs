/*
 * Main-menu layer manager that opens the menu, prepares and plays a background video, and ends the
 * load screen once the video is ready or reports an error. After a real-time wait it shows the
 * retro mode screen on the first run, and it reopens the menu whenever the last layer closes.
 */
using Garrato.Utility;
using UnityEngine;
using UnityEngine.Video;

namespace Garrato.UI
{
    /// <summary>
    /// Holds each UI panel.
    /// </summary>
    public class MenuGUIManager : GUIManager
    {
        
        [Header("UILayers")]
        public MainMenuUI menuLayer;
        public LoadGameUILayer loadGameLayer;
        public OptionsMenuUI optionsLayer;
        public LoadScreenUI loadScreen;
        public RetroModeUILayer retroModeScreen;
        
        public LayerUI creditsLayer;
        public LayerUI fastPlayLayer;
        
        [Header("Video Handling")]
        public VideoPlayer player;

        public float retroModeWait = 2;

        public void Start()
        {
            OpenLayer(menuLayer);

            // Removing each handler before adding it keeps a second Start call from subscribing
            // twice.
            player.prepareCompleted -= OnReady;
            player.prepareCompleted += OnReady;
            player.errorReceived -= OnError;
            player.errorReceived += OnError;
            player.Prepare();
            player.Play();

            Debug.Log($"Starting retro mode check...");
            StartCoroutine(RetroMode());
        }

        private System.Collections.IEnumerator RetroMode()
        {
            Debug.Log($"waiting...");
            // A real-time wait, so it elapses even when the time scale is zero.
            yield return new WaitForSecondsRealtime(retroModeWait);
            Debug.Log($"Checking Now");
            // The prefs flag is set as soon as the screen is shown, so it appears only once per
            // saved preferences, with the high retro effect preset.
            if (PlayerPrefs.GetInt("RetroModeSelected", 0) == 0)
            {
                Debug.Log($"Display retro mode");
                PlayerPrefs.SetInt("RetroModeSelected", 1);
                GarratoSettings.currentGameSettings.retroEffect = GameSettings.PixelizeEffect.High;
                retroModeScreen.SetFirstTime();
                retroModeScreen.OpenLayer();
            }
        }

        private void OnError(VideoPlayer source, string message)
        {
            Debug.LogError("Video Player :: " + message);
            
            //If we get an error then the loadScreen will never close so do it here.
            player.errorReceived -= OnError;
            loadScreen.OnMainLoadEnd();
        }

        private void OnReady(VideoPlayer source)
        {
            Debug.Log("Video Player :: Ready");
            // Each handler unsubscribes itself, and either path ends the load screen.
            player.prepareCompleted -= OnReady;
            loadScreen.OnMainLoadEnd();
        }

        protected override void CloseLayerInternal(LayerUI layer, bool hidden)
        {
            base.CloseLayerInternal(layer, hidden);
            
            // Unlike the game manager, hidden is not checked here, so the menu reopens whenever a
            // close empties the stack.
            if (layerStack.Count == 0 && menuLayer != null)
            {
                OpenLayer(menuLayer);
            }
        }
    }
}
