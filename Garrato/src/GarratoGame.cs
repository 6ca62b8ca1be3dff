/*
 * Holds the running game's singleton and the global switches other systems read. Awake loads the
 * prepared save state, then enters either stage mode or play mode. Stage mode poses the camera at
 * the nearest main menu location; play mode builds the UI, spawns the player record and may open
 * character creation. Time scale, pause, load screen and free camera state live here and are
 * announced through static events that subscribers such as AutoSaver hook. Static layer numbers
 * back the bitmask helpers at the end, and Update reads debug, UI and free camera keys outside
 * stage mode.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Profiling;
using Garrato.Audio;
using Garrato.RecordSystem;
using System.Collections.Generic;
using Garrato.UI;
using Garrato.Utility;

namespace Garrato
{
    [ScanClassForReload()]
    public class GarratoGame : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; other classes reach the game through it.
        /// </summary>
        [ClearOnReload]
        public static GarratoGame instance;

        public static int maxCharacters = 500;
        public static Vector3 gravity = new Vector3(0, -9.8f, 0);

        /// <summary>
        /// Layer indices, not masks; the mask helpers at the end turn each into a bit with 1
        /// &lt;&lt; layer.
        /// </summary>
        public static int waterLayer = 4;
        public static int elementLayer = 21;

        public static int doorLayer = 15;
        public static int itemLayer = 16;
        public static int damagableLayer = 17;
        public static int playerLayer = 18;
        public static int npcLayer = 19;
        public static int noInteriorLightLayer = 13;

        public static int weatherCollisionLayer = 20;

        public static int postProcessLayer = 12;

        [Header("Asset References")]
        public WorldData worldData;

        public GameObject freeCameraPrefab;

        public GameObject playerPrefab;

        public GameObject uiManagerPrefab;

        [Header("Scene References")]
        [RecordReferenceInfo(typeof(PlayerRecord))]
        public RecordReference playerRecordReference;

        [Header("Avatar Debug Values")]
        public bool enableAvatarAtlas = true;
        public bool enableAvatarCombine = true;

        [Header("Terrain Debug Values")]
        public bool enableTerrainSlicing = false;
        public bool disableTerrainSaveToAsset = false;
        public bool enableTerrainCachedInEditor = false;

        [Header("Editor Debug Values")]
        public bool disablePlayerCreation = false;
        /// <summary>
        /// SetAIActive and SetNavigationActive keep disableAI and disableNavigation in step with
        /// what they apply.
        /// </summary>
        public bool disableAI = false;
        public bool disableNavigation = false;
        public bool disableVolumeSpawning = false;

        /// <summary>
        /// Set from the instantiated UI in EnterPlayMode, so it stays null in stage mode; several
        /// methods check it before use.
        /// </summary>
        [NonSerialized]
        public GameGUIManager gameUI;

        public bool freeCameraEnabled { get; private set; }
        public bool forceNoTimescale { get; private set; }

        public bool isPaused { get; private set; }
        public bool isMouseLocked { get; private set; }

        public bool timeStopped { get; private set; }

        public bool isLoadScreenEnabled { get; private set; }
        public bool keyboardDisabled { get; private set; }

        /// <summary>
        /// Multiplied with engineTimeScale in UpdateTimescale; tools such as the free camera key
        /// set it independently of the game's own scale.
        /// </summary>
        public float toolTimeScale { get; private set; } = 1;
        private float engineTimeScale = 1;

        private GameObject freeCamera;

        /// <summary>
        /// Parallel lists: entry i of each belongs to the same body frozen by
        /// ApplyPauseRigidbodyFix.
        /// </summary>
        private List<Rigidbody> pausingSleepingRigidBodies = new List<Rigidbody>();
        private List<Vector3> pausedRigidBodiesVelocity = new List<Vector3>();
        private List<Vector3> pausedRigidBodiesAngularVelocity = new List<Vector3>();

        [ClearOnReload]
        public static event Action OnGameStart;

        [ClearOnReload]
        public static event Action OnStageStart;

        [ClearOnReload]
        public static event Action<bool> OnPauseToggle;

        /// <summary>
        /// Raised by DisableLoadScreen just before OnLoadScreenDisable.
        /// </summary>
        [ClearOnReload]
        public static event Action OnLoadScreenPreDisable;

        [ClearOnReload]
        public static event Action OnLoadScreenEnable;

        [ClearOnReload]
        public static event Action OnLoadScreenDisable;

        [ClearOnReload]
        public static event Action OnMapChange;

        [ClearOnReload]
        public static event Action OnSkyLoad;

        [ClearOnReload]
        public static event Action<bool> OnRegionChange;

        [ClearOnReload]
        public static event Action OnPlayerLoad;

        /// <summary>
        /// True while a load screen is up or a pause has stopped time.
        /// </summary>
        public bool IsLoadingOrTimeStopped
        {
            get
            {
                return isLoadScreenEnabled || timeStopped;
            }
        }

        public bool DialogEnabled { get; set; }

        private void Awake()
        {
            // Assigned first so that code reached from the mode setup below can already use the
            // instance.
            instance = this;

            // Resets the engine scale, so Time.timeScale starts at the tool scale, which is 1 by
            // default.
            SetTimescale(1);

            if (Debug.isDebugBuild || Application.isEditor)
            {
                // Debug and editor runs double the profiler's temp allocator request.
                Profiler.SetTempAllocatorRequestedSize(Profiler.GetTempAllocatorSize() * 2);
            }
            
            // QuickPlayModeEnabled returns false, so the prepared state is always loaded here and
            // EnterPlayMode never resets the record table.
            if (!QuickPlayModeEnabled())
            {
                GlobalSaveManager.Instance.LoadPreparedState();
            }

            GarratoMaster.Instance.fastPlay = false;

            if (GarratoMaster.Instance.stageMode)
            {
                EnterStageMode();
            }
            else
            {
                EnterPlayMode();
            }
        }

        public static bool QuickPlayModeEnabled()
        {
            return false;
        }

        public static bool ControlPositionEnabled()
        {
            return false;
        }

        private void EnterPlayMode()
        {
            if (QuickPlayModeEnabled())
            {
                WorldManager.instance.worldData.masterRecordTable.ResetTable();
            }

            // From here on, uiManagerPrefab refers to the spawned UI object rather than the asset.
            uiManagerPrefab = Instantiate(uiManagerPrefab);
            gameUI = uiManagerPrefab.GetComponent<GameGUIManager>();
            gameUI.gameObject.SetActive(true);

            // A new game handed no character (no save to load, no created or fast-play character)
            // opens character creation, unless the editor disabled it; its Create starts the game
            // again with the created character.
            bool createCharacter = !disablePlayerCreation && GlobalSaveManager.Instance.statePreparedToLoad == null && GarratoMaster.Instance.initialPlayerCharacterData == null && GarratoMaster.Instance.initialCreationPlayerData == null;

            // createCharacter had to be read above, because the initial character and creation
            // data are pushed into the player record here and then cleared.
            if (GarratoMaster.Instance.initialPlayerCharacterData != null)
            {
                PlayerCharacter.instanceRecord.ForceCharacterData(GarratoMaster.Instance.initialPlayerCharacterData);
            }
            if (GarratoMaster.Instance.initialCreationPlayerData != null)
            {
                PlayerCharacter.instanceRecord.ForceCreationData(GarratoMaster.Instance.initialCreationPlayerData);
            }

            GarratoMaster.Instance.initialPlayerCharacterData = null;
            GarratoMaster.Instance.initialCreationPlayerData = null;

            if (PlayerCharacter.instanceRecord != null)
            {
                // Spawn runs before character creation opens and before OnGameStart subscribers
                // run.
                PlayerCharacter.instanceRecord.Spawn(SaveReason.SaveFile);
            }

            if (createCharacter)
            {
                gameUI.characterCreationPanel.OpenCreatorAndInit();
            }

            if (OnGameStart != null)
            {
                OnGameStart();
            }
        }

        private void EnterStageMode()
        {
            // The camera is posed at the main menu location nearest the saved player position.
            Vector3 spawnPosition = WorldManager.instance.worldData.GetSavedPlayerLocation();
            MainMenuLocation closestMainMenuLocation = WorldManager.instance.currentMap.GetClosestMainMenuLocation(spawnPosition);

            if (closestMainMenuLocation != null)
            {
                CameraManager.CurrentCamera.transform.position = closestMainMenuLocation.position;
                CameraManager.CurrentCamera.transform.rotation = closestMainMenuLocation.rotation;

                if (closestMainMenuLocation.enableDOF)
                {
                    // Depth of field is set on the first Volume under the camera. If there is
                    // none, or its profile lacks DepthOfField, an error is logged and the early
                    // return also skips OnStageStart.
                    Volume vol = CameraManager.CurrentCamera.GetComponentInChildren<Volume>();
                    DepthOfField dofEffect = null;
                    vol?.profile.TryGet(out dofEffect);

                    if (dofEffect == null)
                    {
                        Debug.LogError("Main menu with DOF requires a volume component with DepthOfField effect attached");
                        return;
                    }

                    dofEffect.active = true;
                    // Gaussian mode uses the start and end values, and Bokeh uses focus distance,
                    // focal length and aperture; all of them are written either way.
                    dofEffect.mode.value = closestMainMenuLocation.guassenMode ? DepthOfFieldMode.Gaussian : DepthOfFieldMode.Bokeh;
                    dofEffect.gaussianStart.value = closestMainMenuLocation.dofMin;
                    dofEffect.gaussianEnd.value = closestMainMenuLocation.dofMax;
                    dofEffect.focusDistance.value = closestMainMenuLocation.focusDistance;
                    dofEffect.focalLength.value = closestMainMenuLocation.focalLength;
                    dofEffect.aperture.value = closestMainMenuLocation.aperchure;
                }
            }

            if (OnStageStart != null)
            {
                OnStageStart();
            }
        }

        private void Update()
        {
            // Stage mode takes no game input.
            if (!GarratoMaster.Instance.stageMode)
            {
                GameInput();
            }
        }

        public void SetNavigationActive(bool active)
        {
            disableNavigation = !active;

            foreach (CharacterBase c in WorldSingleton<CharacterManager>.Instance.GetCharacters())
            {
                (c as NonPlayerCharacter).SetNavigatorActive(active);
            }
        }

        public void SetAIActive(bool active)
        {
            disableAI = !active;

            foreach (CharacterBase c in WorldSingleton<CharacterManager>.Instance.GetCharacters())
            {
                (c as NonPlayerCharacter).SetAIActive(active);
            }
        }

        public void SetToolTimescale(float timescale)
        {
            toolTimeScale = timescale;
            UpdateTimescale();
        }

        public void SetTimescale(double timescale)
        {
            engineTimeScale = (float)timescale;
            UpdateTimescale();
        }

        /// <summary>
        /// Either the force flag or a time-stopping pause zeroes both the time scale and the
        /// physics step, ignoring both multipliers.
        /// </summary>
        private void UpdateTimescale()
        {
            if (forceNoTimescale || timeStopped)
            {
                Time.timeScale = 0;
                Time.fixedDeltaTime = 0;
                return;
            }

            // Example: engine scale 1 and tool scale 0.5 give a timeScale of 0.5 and a physics
            // step of half GarratoMaster.fixedDeltaTime, so the number of physics steps per real
            // second stays the same.
            Time.timeScale = engineTimeScale * toolTimeScale;
            Time.fixedDeltaTime = engineTimeScale * toolTimeScale * GarratoMaster.fixedDeltaTime;

            // A tiny but non-zero step is raised to 0.001 seconds, so a product of 0.0004 becomes
            // 0.001; an exact 0 from a zero scale is left alone.
            if (Time.fixedDeltaTime != 0 && Time.fixedDeltaTime < 0.001f)
            {
                Time.fixedDeltaTime = 0.001f;
            }
        }

        public void RegionChange(bool changedMap)
        {
            if (OnRegionChange != null)
            {
                OnRegionChange(changedMap);
            }
        }

        public void PlayerLoad(PlayerCharacter player)
        {
            PlayerCharacter.instance = player;
            if (OnPlayerLoad != null)
            {
                OnPlayerLoad();
            }
        }

        public void SkyLoad()
        {
            if (OnSkyLoad != null)
            {
                OnSkyLoad();
            }
        }

        /// <summary>
        /// Does nothing while a load screen is already up; the fade time reaches the UI only when
        /// gameUI exists.
        /// </summary>
        public void EnableLoadScreen(float fadeTime = 0)
        {
            if (isLoadScreenEnabled)
            {
                return;
            }

            if (gameUI != null)
            {
                gameUI.loadScreen.fadeInTime = fadeTime;
            }
            isLoadScreenEnabled = true;
            if (OnLoadScreenEnable != null)
            {
                OnLoadScreenEnable();
            }
        }

        public void DisableLoadScreen(bool focusHUDOnClose = true)
        {
            if (isLoadScreenEnabled)
            {
                if (gameUI != null)
                {
                    gameUI.loadScreen.focusHUDOnClose = focusHUDOnClose;
                }
                // The flag is cleared before the events fire, so PreDisable subscribers such as
                // the autosave handler already see IsLoadingOrTimeStopped without the load screen
                // part.
                isLoadScreenEnabled = false;
                if (OnLoadScreenPreDisable != null)
                {
                    OnLoadScreenPreDisable();
                }
                if (OnLoadScreenDisable != null)
                {
                    OnLoadScreenDisable();
                }
            }
        }

        public void TriggerOnMapChange()
        {
            OnMapChange?.Invoke();
        }

        /// <summary>
        /// The free camera starts at the current camera's pose, and a first-person player camera is
        /// toggled out of first person before it is enabled.
        /// </summary>
        public void EnableFreeCamera(bool clearStack = false)
        {
            freeCameraEnabled = true;
            freeCamera = Instantiate(freeCameraPrefab);
            freeCamera.transform.position = CameraManager.CurrentCamera.transform.position;
            freeCamera.transform.rotation = CameraManager.CurrentCamera.transform.rotation;

            if (PlayerCharacter.instance.cameraController.firstPerson)
            {
                PlayerCharacter.instance.cameraController.ToggleCameraMode();
            }

            freeCamera.GetComponent<FreeCamera>().Enable();
            // clearStack is passed on to the UI layer stack when the free camera layer opens.
            gameUI.OpenLayer(gameUI.freeCameraLayer, clearStack);
        }

        public void DisableFreeCamera()
        {
            freeCameraEnabled = false;
            freeCamera.GetComponent<FreeCamera>().Disable();
            Destroy(freeCamera);
        }

        public void SetKeyboardDisabled(bool disabled)
        {
            keyboardDisabled = disabled;
        }

        public void GameInput()
        {
            // Repeats the stage mode check from Update for callers other than Update.
            if (GarratoMaster.Instance.stageMode)
            {
                return;
            }

            if (GarratoMaster.Instance.buildSettings.enableDebugTools)
            {
                if (gameUI != null && Input.GetKeyDown(KeyCode.F1))
                {
                    gameUI.debugToolsScreen.ToggleLayer();
                }

                // G toggles the mouse lock only when keyboard input is enabled and no UI element
                // holds selection, so typing G into a field does not trigger it.
                if (Input.GetKeyDown(KeyCode.G) && !keyboardDisabled && EventSystem.current.currentSelectedGameObject == null)
                {
                    LockMouse(!isMouseLocked);
                }
            }

            if (gameUI != null && InputManager.GetKeyDown("toggleUI"))
            {
                // Flips each Canvas under the UI separately, so canvases that were already hidden
                // come back and visible ones hide.
                var canvases = gameUI.GetComponentsInChildren<Canvas>();
                foreach (Canvas c in canvases)
                {
                    c.enabled = !c.enabled;
                }
            }

            if (InputManager.GetKeyDown("freeCamera") && !keyboardDisabled)
            {
                if (!freeCameraEnabled)
                {
                    // Holding left Shift while opening sets the tool time scale to 0; closing goes
                    // through the free camera UI layer rather than calling DisableFreeCamera here.
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        SetToolTimescale(0);
                    }
                    EnableFreeCamera();
                }
                else
                {
                    gameUI.freeCameraLayer.CloseLayer();
                }
            }
            UpdateMouseLock();
        }

        private void UpdateMouseLock()
        {
            // While the mouse is meant to be locked, a primary click re-applies the lock,
            // recovering from anything that released the cursor in between.
            if (InputManager.GetKeyDown("mousePrimary"))
            {
                if (isMouseLocked)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
            }
        }

        public void LockMouse(bool lockMouse)
        {
            if (lockMouse)
            {
                isMouseLocked = true;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            else
            {
                isMouseLocked = false;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// Forces a zero time scale independently of pausing; clearing it restores the multiplied
        /// scale unless time is also stopped.
        /// </summary>
        public void ForceNoTimescale(bool pause)
        {
            forceNoTimescale = pause;
            UpdateTimescale();
        }

        public void PauseGame(bool pause, bool stopTime = true)
        {
            // timeStopped follows stopTime only while pausing, and unpausing always clears it; the
            // cursor is freed while paused and locked again on unpause.
            isPaused = pause;
            timeStopped = isPaused ? stopTime : false;
            UpdateTimescale();
            LockMouse(!pause);

            if (OnPauseToggle != null)
            {
                OnPauseToggle(pause);
            }

            // Bodies are frozen only for a time-stopping pause; any other call, including a pause
            // with stopTime false, restores bodies frozen earlier.
            ApplyPauseRigidbodyFix(pause && stopTime);
        }

        private void ApplyPauseRigidbodyFix(bool pause)
        {
            if (pause)
            {
                Rigidbody[] rbs = FindObjectsOfType<Rigidbody>();
                foreach (Rigidbody rb in rbs)
                {
                    // Only moving, non-kinematic bodies are frozen, and Contains keeps a body from
                    // being stored twice when pausing repeats.
                    if (!rb.isKinematic && !rb.IsSleeping() && !pausingSleepingRigidBodies.Contains(rb))
                    {
                        pausingSleepingRigidBodies.Add(rb);
                        pausedRigidBodiesVelocity.Add(rb.velocity);
                        pausedRigidBodiesAngularVelocity.Add(rb.angularVelocity);
                        // The body is made kinematic only after its velocities are stored, so they
                        // can be handed back on resume.
                        rb.isKinematic = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < pausingSleepingRigidBodies.Count; i++)
                {
                    // Bodies destroyed during the pause are skipped.
                    if (pausingSleepingRigidBodies[i] == null)
                    {
                        continue;
                    }

                    pausingSleepingRigidBodies[i].isKinematic = false;
                    // VelocityChange applies the stored velocity and spin at once, ignoring mass.
                    pausingSleepingRigidBodies[i].AddForce(pausedRigidBodiesVelocity[i], ForceMode.VelocityChange);
                    pausingSleepingRigidBodies[i].AddTorque(pausedRigidBodiesAngularVelocity[i], ForceMode.VelocityChange);
                }

                // Fresh lists drop all stored entries, so the next pause starts empty.
                pausingSleepingRigidBodies = new List<Rigidbody>();
                pausedRigidBodiesVelocity = new List<Vector3>();
                pausedRigidBodiesAngularVelocity = new List<Vector3>();
            }
        }

        public static int LookAtLayers()
        {
            // Example: doorLayer 15 contributes 1 << 15 = 32768 to the mask.
            return (1 << doorLayer) | (1 << npcLayer) | (1 << playerLayer) | (1 << itemLayer) | GetDefaultLayer() | (1 << noInteriorLightLayer) | (1 << damagableLayer);
        }

        public static int DamagableLayers()
        {
            return (1 << doorLayer) | (1 << itemLayer) | (1 << damagableLayer);
        }

        public static int GetDefaultLayer()
        {
            // Returns a mask, not a layer index: 1 is the bit for layer 0.
            return 1;
        }

        public static int GetStaticLayers()
        {
            return (1 << doorLayer) | GetDefaultLayer() | (1 << noInteriorLightLayer) | (1 << waterLayer);
        }

        public static int GetStaticAndDamagableLayers()
        {
            return (1 << doorLayer) | GetDefaultLayer() | (1 << noInteriorLightLayer) | (1 << waterLayer) | (1 << doorLayer) | (1 << npcLayer) | (1 << itemLayer) | (1 << playerLayer) | (1 << damagableLayer);
        }
    }
}
