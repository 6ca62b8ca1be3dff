/*
 * Shows the death screen. When a player exists, OnEnable looks up that character's most recent
 * save, shows the load-last-checkpoint button only if one was found, and starts the fade-in
 * animation. OnEnable can also spawn a death camera attached under the current camera, and
 * OnDisable removes it. The buttons revive the player, reload, load a save, open the load panel or
 * quit to the menu; all but revive first set the time scale back to 1.
 */
using Garrato.Utilities;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Garrato.Utility.FadeUtility;

namespace Garrato.UI
{
    public class DeathUILayer : LayerUI
    {
        /// <summary>
        /// Filled by GetRecentHead in OnEnable; ButtonLoadLastSave reads its file name.
        /// </summary>
        private SaveHead continueSave;

        [SerializeField] private bool enableDeathCamera = false;
        [SerializeField] private GameObject deathCameraPrefab;

        [SerializeField] private Button loadLastCheckpoint;

        // spawned cameras
        private GameObject spawnedDeathCamera;

        [Header("Animation")]
        [SerializeField] private Garrato.Utility.FaderUI backgroundFader;
        [SerializeField] private Garrato.Utility.FaderUI deathTextFader;
        [SerializeField] private Garrato.Utility.FaderUI buttonListFader;

        [SerializeField] private float backgroundDelay;
        [SerializeField] private float deathTextDelay;
        [SerializeField] private float buttonListDelay;
        [SerializeField] private float backgroundSpeed;
        [SerializeField] private float deathTextSpeed;
        [SerializeField] private float buttonListSpeed;

        public GameGUIManager Manager
        {
            get
            {
                // The base manager must be a GameGUIManager, or this cast throws.
                return (GameGUIManager)base.Manager;
            }
        }

        // Plays the animation
        public void ShowAnimation()
        {
            // The three fades run side by side, and each delay counts from this call rather than
            // from the previous fade. Example: delays of 0, 0.5 and 1 bring in the background,
            // then the text, then the buttons half a second apart.
            StartCoroutine(BackgroundFade());
            StartCoroutine(DeathTextFade());
            StartCoroutine(ButtonListFade());
        }

        private void OnEnable()
        {
            if(PlayerCharacter.instance == null)
            {
                // Without a player, no save lookup, animation or camera change happens.
                return;
            }

            bool loadLastSave = MonoBehaviourSingleton<GlobalSaveManager>.Instance.GetRecentHead(out continueSave, PlayerCharacter.instance.characterData.CharName);

            loadLastCheckpoint.gameObject.SetActive(loadLastSave);

            ShowAnimation();

            // Removes a camera left over from an earlier enable so they don't stack up.
            if (spawnedDeathCamera != null)
            {
                Destroy(spawnedDeathCamera);
            }

            if (enableDeathCamera)
            {
                spawnedDeathCamera = Instantiate(deathCameraPrefab);
                // Passing false keeps the prefab's local offsets relative to the camera.
                spawnedDeathCamera.transform.SetParent(CameraManager.CurrentCamera.transform, false);
            }
        }

        private void OnDisable()
        {
            if(spawnedDeathCamera != null)
            {
                Destroy(spawnedDeathCamera);
            }
        }

        public void ButtonRevive()
        {
            PlayerCharacter.instance.Revive();
        }

        public void ButtonReload()
        {
            GarratoGame.instance.SetTimescale(1);
            GarratoMaster.PlayGame();
        }

        public void ButtonLoadLastSave()
        {
            GarratoGame.instance.SetTimescale(1);
            MonoBehaviourSingleton<GlobalSaveManager>.Instance.LoadGame(continueSave.fileName);
        }

        public void ButtonLoad()
        {
            GarratoGame.instance.SetTimescale(1);
            Manager.loadGamePanel.OpenLayer();
        }

        public void QuitToMenu()
        {
            GarratoGame.instance.SetTimescale(1);
            GarratoMaster.PlayMainMenu();
        }

        public override PauseType PausesGame()
        {
            return PauseType.LockOnly;
        }

        public override bool EnableBlurEffect()
        {
            return false;
        }

        private IEnumerator BackgroundFade()
        {
            // Realtime waits still finish when the time scale is 0.
            yield return new WaitForSecondsRealtime(backgroundDelay);

            backgroundFader.FadeIn(backgroundSpeed);
        }

        private IEnumerator DeathTextFade()
        {
            yield return new WaitForSecondsRealtime(deathTextDelay);

            deathTextFader.FadeIn(deathTextSpeed);
        }

        private IEnumerator ButtonListFade()
        {
            yield return new WaitForSecondsRealtime(buttonListDelay);

            buttonListFader.FadeIn(buttonListSpeed);
        }
    }
}
