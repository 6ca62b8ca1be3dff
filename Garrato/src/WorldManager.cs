/*
 * Keeps the world-level runtime state: which map is current and which is loaded, and which cells
 * are fully loaded or shown as distant meshes or edge tiles. It also keeps a SceneSaver for each
 * loaded scene or cell root. Awake creates the collections, hooks scene load and unload events to
 * add and remove savers, builds the region manager and resets every map. The fog-of-war manager is
 * created later through the saver interface's Init, and its data is all this component saves and
 * loads. Each frame it finds the cell nearest the camera and ticks the region manager, fog of war
 * and runtime instance records. As cells load and unload, the add and remove methods toggle each
 * cell's distant mesh so the full cell and its distant mesh are not both active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Profiling;
using Garrato.RecordSystem;

namespace Garrato {
    //This class handles world management such as returning the player to dimensions they were in before,
    //Handling the world posiiton of the current active scene,
    //And registering scene objects for dynamic cell records
    //Handles global managers too. Those being: Region Manager

    [ScanClassForReload]
    public class WorldManager : MonoBehaviour, IComponentSaver {
        //References
        [ClearOnReload]
        public static WorldManager instance;
        /// <summary>
        /// Supplies the maps reset in Awake and the master record table read by GetInstanceTable
        /// and reset by the streamer.
        /// </summary>
        public WorldData worldData;
        

        //Save
        private static readonly ProfilerMarker saveFoWMarker = new ProfilerMarker("Save Fog of War");


        #region Setup / Save
        private void Awake() {
            //Sets an indication that any scripts checking this after the first Reload, are doing so before coming out of that reload
            WorldManager.isReloading = false;

            //References
            instance = this;

            //Lists and Dictionaries
            loadedCells = new List<CellData>();
            // These collections are recreated here, so entries from a previous run are dropped.
            // distantCellsWaitingToEnable is not recreated and keeps its field initializer.
            distantCells = new List<CellData>();
            edgeTileCells = new List<Vector2Int>();
            cellPrefabs = new Dictionary<CellData, GameObject>();
            distantCellMeshes = new Dictionary<CellData, GameObject>();
            edgeTiles = new Dictionary<Vector2Int, GameObject>();
            pooledDistantCellMeshes = new Dictionary<CellData, GameObject>();

            //Subscribe
            SceneManager.sceneLoaded += OnSceneLoad;
            // Both handlers are removed again in OnDestroy, so a destroyed instance stops
            // receiving scene events.
            SceneManager.sceneUnloaded += OnSceneUnload;

            //Managers
            regionManager = new RegionManager();
            regionManager.Init(this);

            // Reset map start states
            foreach(MapData map in worldData.maps) {
                map.Init();
            }
            // currentMap starts at the inspector default while loadedMap stays null, so the
            // streamer sees a mismatch and queues loading this map.
            currentMap = defaultMap;
        }

        /// <summary>
        /// Runs through the saver interface, not Awake. Until then fogOfWarManager is null; Update
        /// guards with a null-conditional, but the other saver methods dereference it directly, so
        /// Init must run first.
        /// </summary>
        void IComponentSaver.Init() {
            fogOfWarManager = new MapFogOfWar();
        }

        void IComponentSaver.CreateState() {
            fogOfWarManager.CreateState();
        }

        ComponentState IComponentSaver.SaveState(SaveReason reason) {
            ComponentState newState = new ComponentState();

            using (saveFoWMarker.Auto()) {
                // Only the fog-of-war data goes into the state; the profiler marker times that
                // step.
                newState.basicdata = fogOfWarManager.SaveState();
            }
            return newState;
        }

        void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason) {
            fogOfWarManager.LoadState(saveData.basicdata);
        }

        /// <summary>
        /// Reports zero cost for every stack mode.
        /// </summary>
        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode) {
            return 0;
        }

        private void OnDestroy() {
            //Unsubscribe
            SceneManager.sceneLoaded -= OnSceneLoad;
            SceneManager.sceneUnloaded -= OnSceneUnload;

            //Managers
            regionManager.Destroy();
        }
        #endregion


        private void Update() {
            // With no current map, neither the cell lookup nor any manager updates run this frame.
            if(currentMap == null) return;
            //Update the current cell
            currentCell = currentMap.GetClosestCellByGlobalPosition(CameraManager.CurrentCamera.transform.position);

            //Update Managers
            regionManager.Update();
            fogOfWarManager?.Update();

            //Update Scene Records
            RuntimeInstanceRecordManager.Update();
        }

        /// <summary>
        /// The cast throws InvalidCastException if the table registered as "instances" is not this
        /// wrapper type.
        /// </summary>
        public InstanceCellRecordTableWrapper GetInstanceTable() {
            return (InstanceCellRecordTableWrapper)worldData.masterRecordTable.GetTable("instances");
        }

        #region Distant Cell Management

        /// <summary>
        /// Registers or replaces the distant mesh for a cell, and the list never gets duplicates.
        /// With onlyEnableIfCellUnloaded false, the prefab's active state is left as the caller set
        /// it.
        /// </summary>
        public void AddDistantCell(CellData cell, GameObject spawnedPrefab, bool onlyEnableIfCellUnloaded) {
            distantCellMeshes[cell] = spawnedPrefab;
            if(!distantCells.Contains(cell)) distantCells.Add(cell);

            //onlyEnableIfCellUnloaded is a boolean to specify that the prefab should be enabled only if the loaded cell it is assoicated with is not loaded
            //This is to account for edge cases where the cell hasn't been unloaded yet
            //This is necesarry due to an architecture change where cells no longer unload when entered, but when you leave
            if(onlyEnableIfCellUnloaded) {
                // A still-loaded cell keeps its distant mesh hidden and is queued so
                // RemoveCellFromLoaded shows it when the cell unloads.
                if(loadedCells.Contains(cell)) {
                    spawnedPrefab.SetActive(false);
                    distantCellsWaitingToEnable.Add(cell);
                }
                else {
                    spawnedPrefab.SetActive(true);
                    distantCellsWaitingToEnable.Remove(cell);
                }
            }
        }

        /// <summary>
        /// Only forgets the mesh; the GameObject is neither deactivated nor destroyed here.
        /// </summary>
        public void RemoveDistantCell(CellData cell) {
            distantCellMeshes.Remove(cell);
            distantCells.Remove(cell);

            if(distantCellsWaitingToEnable.Contains(cell)) distantCellsWaitingToEnable.Remove(cell);
        }
        #endregion

        #region Scene Savers

        List<SceneSaver> sceneSavers = new List<SceneSaver>();

        /// <summary>
        /// Scene loads during play register a saver keyed by the ID derived from the scene name.
        /// </summary>
        public void OnSceneLoad(Scene scene, LoadSceneMode mode) {
            if(!Application.isPlaying) return;
            AddSceneSaver(scene);
        }

        public void OnSceneUnload(Scene scene) {
            if(!Application.isPlaying) return;
            RemoveSceneSaver(scene);
        }

        /// <summary>
        /// Dictionary.Add throws if the cell already has a prefab, so a cell must be removed before
        /// it is added again with one. The distant mesh is hidden after the load event fires.
        /// </summary>
        public void AddCellToLoaded(CellData cell, GameObject cellPrefab = null) {
            if(cellPrefab != null)
                cellPrefabs.Add(cell, cellPrefab);

            loadedCells.Add(cell);
            OnCellLoad?.Invoke();
            if(distantCellMeshes.ContainsKey(cell)) distantCellMeshes[cell].SetActive(false);
        }

        /// <summary>
        /// Only a distant mesh queued by AddDistantCell is re-enabled here; other distant meshes
        /// keep their current state.
        /// </summary>
        public void RemoveCellFromLoaded(CellData cell) {
            if(cellPrefabs.ContainsKey(cell))
                cellPrefabs.Remove(cell);

            loadedCells.Remove(cell);
            OnCellUnLoad?.Invoke();
            if(distantCellsWaitingToEnable.Contains(cell)) {
                distantCellMeshes[cell].SetActive(true);
                distantCellsWaitingToEnable.Remove(cell);
            }
        }

        public GameObject GetCellPrefab(CellData cell) {
            if(cellPrefabs.ContainsKey(cell))
                return cellPrefabs[cell];
            return null;
        }

        //A little redundant, probably. Also shouldn't be used publically.
        public bool CellIsLoaded(CellData cell) {
            if(loadedCells.Contains(cell)) return true;
            return false;
        }

        public bool CellIsDistant(CellData cell) {
            if(distantCells.Contains(cell)) return true;
            return false;
        }

        public delegate void LoadAction();
        public event LoadAction OnCellLoad;
        public event LoadAction OnCellUnLoad;
        [System.NonSerialized]
        public List<CellData> loadedCells = new List<CellData>();
        [System.NonSerialized]
        public List<CellData> distantCells = new List<CellData>();
        [System.NonSerialized]
        public List<Vector2Int> edgeTileCells = new List<Vector2Int>();
        [System.NonSerialized]
        public List<CellData> distantCellsWaitingToEnable = new List<CellData>();


        /// <summary>
        /// For example, "cell_A1" looks up ID "A1" in the loaded map. Other names, or no loaded
        /// map, give null. This reads the static instance, so a WorldManager must exist.
        /// </summary>
        public static CellData GetCellFromSceneName(string sceneName) {
            if(sceneName.StartsWith("cell_")) {
                if(instance.loadedMap == null) return null;
                return instance.loadedMap.GetCellByID(sceneName.Remove(0, "cell_".Length));
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Prefixes are checked in turn, and a later match would overwrite an earlier one. For
        /// example, "map_forest" gives "forest", and a name with none of the three prefixes gives
        /// null.
        /// </summary>
        public static string GetIDFromSceneName(string sceneName) {
            string ret = null;
            if(sceneName == null) return ret;
            if(sceneName.StartsWith("world_")) ret = sceneName.Remove(0, "world_".Length);
            if(sceneName.StartsWith("map_")) ret = sceneName.Remove(0, "map_".Length);
            if(sceneName.StartsWith("cell_")) ret = sceneName.Remove(0, "cell_".Length);
            return ret;
        }

        /// <summary>
        /// Savers without a cell are skipped; each dynamic component of a cell saver is told the
        /// cell its scene belongs to.
        /// </summary>
        public void UpdateDynamicSaverScenes() {
            foreach(SceneSaver saver in sceneSavers) {
                if(saver.cell == null) continue;
                for(int i = 0; i < saver.dynamicSaveComponents.Count; i++) {
                    saver.dynamicSaveComponents[i].UpdateCellScene(saver.cell);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes by callers affect this manager.
        /// </summary>
        public List<SceneSaver> GetAllSceneSavers() {
            return sceneSavers;
        }

        public SceneSaver GetSceneSaver(Scene scene) {
            if(!Application.isPlaying) return null;
            if(scene.name == null) {
                throw new System.Exception("Scene Issue");
            }
            string id = GetIDFromSceneName(scene.name);
            return GetSceneSaver(id);
        }

        public SceneSaver GetSceneSaver(string id) {
            if(!Application.isPlaying) return null;
            foreach(SceneSaver sceneSaver in sceneSavers) {
                if(sceneSaver.id == id) return sceneSaver;
            }
            return null;
        }

        public SceneSaver AddSceneSaver(Scene scene) {
            if(!Application.isPlaying) return null;
            if(scene.name == null) return null;
            // A name without a known prefix gives a null ID, which matches any saver whose id is
            // null, so all such scenes resolve to one shared saver.
            string id = GetIDFromSceneName(scene.name);
            // If a saver with this ID exists it is returned instead, so loading the same scene
            // again adds no duplicate.
            if(GetSceneSaver(id) == null) {
                SceneSaver sceneSaver = new SceneSaver {
                    id = id,
                    sceneId = scene.name,
                    scene = scene,
                    cell = WorldManager.GetCellFromSceneName(scene.name)
                };

                sceneSavers.Add(sceneSaver);
                return sceneSaver;
            }
            else return GetSceneSaver(id);
        }

        /// <summary>
        /// For a cell instantiated under a root object rather than in its own scene. The cell ID is
        /// the key, matching the ID a "cell_" scene of that cell would derive.
        /// </summary>
        public SceneSaver AddSceneSaver(CellData cell, GameObject root) {
            if(!Application.isPlaying) return null;
            if(GetSceneSaver(cell.id) == null) {
                SceneSaver sceneSaver = new SceneSaver {
                    id = cell.id,
                    sceneId = null,
                    root = root,
                    cell = cell
                };

                sceneSavers.Add(sceneSaver);
                return sceneSaver;
            }
            else return GetSceneSaver(cell.id);
        }

        public void RemoveSceneSaver(Scene scene) {
            if(!Application.isPlaying) return;
            string id = GetIDFromSceneName(scene.name);
            // Removal is by derived ID, so unloading any scene with the same ID removes the saver
            // they share.
            if(GetSceneSaver(id) != null) {
                sceneSavers.Remove(GetSceneSaver(id));
            }
        }

        public void RemoveSceneSaver(string id) {
            if(!Application.isPlaying) return;
            if(GetSceneSaver(id) != null) {
                sceneSavers.Remove(GetSceneSaver(id));
            }
        }
        #endregion

        #region Worldmap Positioning
        /// <summary>
        /// Set to false again in Awake and cleared on reload with the other marked static state.
        /// </summary>
        [ClearOnReload] public static bool isReloading = false;
        #endregion

        #region Cell Management

        /// <summary>
        /// Maps each distant cell to its mesh. The streamer passes this dictionary as the set of
        /// distant terrains already present.
        /// </summary>
        [System.NonSerialized] public Dictionary<CellData, GameObject> distantCellMeshes;
        [System.NonSerialized] public Dictionary<CellData, GameObject> pooledDistantCellMeshes;

        [System.NonSerialized] public Dictionary<Vector2Int, GameObject> edgeTiles;
        /// <summary>
        /// Only cells added with a non-null prefab appear in cellPrefabs.
        /// </summary>
        [System.NonSerialized] public Dictionary<CellData, GameObject> cellPrefabs;

        /// <summary>
        /// Recomputed every frame from the camera in Update.
        /// </summary>
        [System.NonSerialized]
        public CellData currentCell;

        #endregion

        #region Managers
        [System.NonSerialized]
        public RegionManager regionManager;
        [System.NonSerialized]
        public MapFogOfWar fogOfWarManager;
        #endregion

        [Header("Settings")]
        public float postProcessTransitionSpeed;
        [SerializeField] MapData defaultMap;
        /// <summary>
        /// loadedMap is the map actually streamed in. When it differs from currentMap, the streamer
        /// unloads it and loads currentMap.
        /// </summary>
        [System.NonSerialized] public MapData loadedMap;
        [System.NonSerialized] public MapData currentMap;

        public float randomEventDelay = 5;
        public float randomEventChance = 0.5f;
    }
}
