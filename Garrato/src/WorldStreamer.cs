/*
 * Decides which map cells around the camera should be fully loaded, shown as distant terrain or
 * shown as edge tiles. It queues load and unload tasks for them on a stream queue that it ticks
 * each frame. A coroutine calls UpdateStreamer every updateDelay seconds; that call does nothing
 * while tasks are pending or in quickplay, and the first call only applies settings. UpdateMap
 * either swaps maps, by queuing unloads of the loaded map's content and a load of the current map,
 * or compares the wanted cells against what WorldManager records. This class only queues work; it
 * never edits WorldManager's lists itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garrato.Reflection;
using System;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;


namespace Garrato {

    //Find Grid Position of Camera

    [ScanClassForReload]
    public class WorldStreamer : MonoBehaviour {
        [ClearOnReload]
        public static WorldStreamer instance;

        public bool LoadedInitialCells { get; set; }

        public bool DebugDisableStreaming { get; set; }

        private bool initialSettingsUpdate;
        private void Awake() {
            instance = this;

            //In editor, if there are multiple scenes, destroy it all
            if(Application.isEditor && SceneManager.sceneCount > 1 && !GarratoMaster.Instance.stageMode) {
                WorldManager.instance.worldData.masterRecordTable.ResetTable();
                isClearing = true;
                ClearEditorScenes();
                return;
            }

            GarratoSettings.AddToSettingsChange(OnSettingsUpdate);
            

            StartCoroutine(SlowUpdateLoop());
        }

        public CellData centerCell;
        public Action OnCenterCellChange;

        bool isClearing;

        public float updateDelay = 0.5f;

        /// <summary>
        /// Full-load radius in grid cells; OnSettingsUpdate resets it to 1.5 each time.
        /// </summary>
        float gridLoadDistance = 1.5f;

        bool enableDistantTerrain = true;
        float distantTerrainLoadDistance = 1;
        Vector2Int[] distTerrainCells = new Vector2Int[5000];
        Vector2Int[] asyncCells = new Vector2Int[36];
        /// <summary>
        /// Buffers reused across updates. Each fill returns a count, and only that many leading
        /// entries are read.
        /// </summary>
        Vector2Int[] loadCells = new Vector2Int[36];
        Vector2Int[] edgeTileCells = new Vector2Int[5000];

        public StreamQueue streamQueue = new StreamQueue();

        private void Update() {
            if(WorldManager.instance == null) return;

            if(DebugDisableStreaming) return;

            // Tasks run only here, so disabling streaming or having no WorldManager pauses the
            // whole queue.
            streamQueue.Update();
        }

        public bool quickPlay;

        /// <summary>
        /// The distance applies at once through a forced update unless tasks are pending or
        /// quickplay is on. Otherwise it is used the next time cells are recomputed.
        /// </summary>
        public void ForceDistantTerrainDistance(float distance) {
            distantTerrainLoadDistance = distance;
            if(!streamQueue.HasTasks() && !quickPlay) {
                UpdateMap(true);
            }
        }

        private void OnSettingsUpdate() {
            gridLoadDistance = 1.5f;
            distantTerrainLoadDistance = GarratoSettings.currentGraphicsSettings.GetDistantTerrainDistance();
            enableDistantTerrain = GarratoSettings.currentGraphicsSettings.GetEnableDistantTerrain();

            // Stage mode overrides the graphics settings with distant terrain on and distance 10.
            if(GarratoMaster.Instance.stageMode) {
                enableDistantTerrain = true;
                distantTerrainLoadDistance = 10;
            }

            if(!streamQueue.HasTasks() && !quickPlay) {
                UpdateMap(true);
            }
        }

        private void ClearEditorScenes() {
            Debug.Log($"<color=yellow>Starting with Clean Slate</color>");
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        Vector3 overrideCameraPosition;
        bool enableOverrideCameraPosition;
        Action overrideOnComplete;

        public void ClearOverrideUpdate() {
            enableOverrideCameraPosition = false;
        }

        /// <summary>
        /// The given position replaces the camera in the grid scan. The callback runs on the next
        /// map change event, after which the handler is removed and the override cleared.
        /// </summary>
        public void OverrideUpdateStreamer(Vector3 position, Action onComplete) {
            enableOverrideCameraPosition = true;
            overrideCameraPosition = position;
            overrideOnComplete = onComplete;
            GarratoGame.OnMapChange += OnOverrideUpdateComplete;
            UpdateStreamer(true);
        }

        void OnOverrideUpdateComplete() {
            GarratoGame.OnMapChange -= OnOverrideUpdateComplete;
            overrideOnComplete?.Invoke();
            WorldStreamer.instance.ClearOverrideUpdate();
        }

        /// <summary>
        /// force bypasses only the pending-task check; quickplay and the first-call settings step
        /// still return false. That first call runs OnSettingsUpdate, which may itself run
        /// UpdateMap(true).
        /// </summary>
        public bool UpdateStreamer(bool force = false) {
            if(WorldManager.instance == null) return false;


            //Dont load any content if a map or grid cell is still loading
            if(streamQueue.HasTasks() && !force) return false;

            //While in quickplay, ignore map streaming
            if(quickPlay) return false;

            if(!initialSettingsUpdate) {
                OnSettingsUpdate();
                initialSettingsUpdate = true;
                return false;
            }

            return UpdateMap(false);
        }


        //Detects when the player has passed into a new cell, then updates what cells should and should not be loaded
        //Also handles loading assets
        private IEnumerator SlowUpdateLoop() {
            while(true) {
                UpdateStreamer();
                yield return new WaitForSeconds(updateDelay);
            }
        }

        //Update the map
        public bool UpdateMap(bool force) {
            // On a map change the loading screen is shown and the queue set to quick mode. The old
            // map's content is queued for unload before the new map's load task.
            if(WorldManager.instance.loadedMap != WorldManager.instance.currentMap) {
                GarratoGame.instance.EnableLoadScreen(0f);
                instance.streamQueue.quickMode = true;
                if(WorldManager.instance.loadedMap != null) { //Unload old map
                    UnloadCurrentMap();
                }
                streamQueue.AddTask(new LoadMapTask(WorldManager.instance.currentMap));
                //Load new cells (using emptied cells since nothing is loaded yet):    
                return UpdateGriddedMap(WorldManager.instance.currentMap, new List<CellData>(), new Dictionary<CellData, GameObject>(), force);
            }
            else {
                return UpdateGriddedMap(WorldManager.instance.loadedMap, WorldManager.instance.loadedCells, WorldManager.instance.distantCellMeshes, force);
            }

        }

        /// <summary>
        /// The lists are read now, so the queued tasks cover the cells loaded at this moment. The
        /// map unload comes last, after its cells, distant cells and edge tiles.
        /// </summary>
        public void UnloadCurrentMap() {
            GarratoGame.instance.EnableLoadScreen(0f);
            instance.streamQueue.quickMode = true;
            foreach(CellData cell in WorldManager.instance.loadedCells) {
                streamQueue.AddTask(new UnloadCellTask(cell, true));
            }
            foreach(CellData cell in WorldManager.instance.distantCells) {
                streamQueue.AddTask(new UnloadDistantCellTask(cell));
            }
            foreach(Vector2Int edgeTile in WorldManager.instance.edgeTileCells) {
                streamQueue.AddTask(new UnloadEdgeTileTask(WorldManager.instance.loadedMap, edgeTile));
            }
            streamQueue.AddTask(new UnloadMapTask(WorldManager.instance.loadedMap));
        }

        // Update the grid and update distant terrains
        public bool UpdateGriddedMap(MapData map, List<CellData> loadedCells, Dictionary<CellData, GameObject> distantTerrains, bool force) {
            if(CameraManager.CurrentCamera == null) return false;
            Vector3 position = CameraManager.CurrentCamera.transform.position;
            if(enableOverrideCameraPosition) {
                position = overrideCameraPosition;
            }

            // For example, x 250, z -10 and cellSize 100 give (2, -1). The value is replaced below
            // by the nearest cell's grid position plus its map's grid offset.
            Vector2 newOffsetPosition = new Vector2(Mathf.FloorToInt(position.x / map.mapSettings.cellSize), Mathf.FloorToInt(position.z / map.mapSettings.cellSize));
            CellData newClosestCell = map.GetClosestCellByGlobalPosition(position);


            //If the closest cell has not changed, don't do anything
            if(centerCell == newClosestCell && !force) {
                return false;
            }

            // Listeners hear of the new center before any task is queued.
            centerCell = newClosestCell;
            OnCenterCellChange?.Invoke();

            newOffsetPosition = centerCell.gridPosition + centerCell.map.gridOffset;




            int distTerrainCellsAmount = 0;
            int edgeTileCellsAmount = 0;

            if(enableDistantTerrain) { //This IF statement can be removed since its just a double check. It is already checked on StreamQueue :)
                // The counts say how many buffer entries are valid. Distant terrain scans existing
                // cells, while edge tiles scan out-of-bounds positions within the same radius.
                distTerrainCellsAmount = map.GetCellGridPositionsInRadius(distTerrainCells, newOffsetPosition, distantTerrainLoadDistance, MapData.ScanMode.noNull);

                if(map.mapSettings.distantEdgeTilePrefab != null) {
                    edgeTileCellsAmount = map.GetCellGridPositionsInRadius(edgeTileCells, newOffsetPosition, distantTerrainLoadDistance, MapData.ScanMode.outOfBounds);
                }
            }

            // The full-load ring uses gridLoadDistance around the same center.
            int loadCellsAmount = map.GetCellGridPositionsInRadius(loadCells, newOffsetPosition, gridLoadDistance, MapData.ScanMode.noNull);

            List<CellData> distTerrainCellsToLoad = new List<CellData>();
            List<CellData> loadCellsToLoad = new List<CellData>();
            List<Vector2Int> edgeTileCellsToLoad = new List<Vector2Int>();

            #region Load Cells
            //Load
            for(int i = 0; i < loadCellsAmount; i++) {//New Loaded Cells:
                CellData cell = map.GetCellByGridPosition(loadCells[i]);
                if(cell == null) continue;
                if(!loadedCells.Contains(cell)) {
                    loadCellsToLoad.Add(cell);
                }
            }

            #endregion

            #region Unload Cells

            List<CellData> cellsToUnload = new List<CellData>();

            foreach(CellData cell in loadedCells) {
                // Compared by integer grid position over the valid part of loadCells only, so
                // leftover entries from earlier scans are ignored.
                if(!ArrayContains(loadCells, cell.GridPositionInt, loadCellsAmount)) {
                    cellsToUnload.Add(cell);
                }
            }

            #endregion

            #region Load Distant Cells


            for(int i = 0; i < distTerrainCellsAmount; i++) { //New Distant Cells
                CellData cell = map.GetCellByGridPosition(distTerrainCells[i]);
                if(cell == null) continue;
                // A loaded cell is a distant candidate only if it is about to unload. Cells about
                // to load fully, cells with terrain disabled and cells without a generated distant
                // prefab are excluded.
                if(!loadedCells.Contains(cell) || cellsToUnload.Contains(cell)) { //If the cell is not loaded or the cell is about to unload, then add it
                    if(!loadCellsToLoad.Contains(cell) && !cell.cellSettings.disableTerrain) {
                        if(cell.map.GeneratedMapAssets != null) {
                            if(cell.map.GeneratedMapAssets.GetCellDistantPrefab(cell) != null)
                                distTerrainCellsToLoad.Add(cell);
                        }
                    }
                }
            }

            #endregion

            #region Unload Distant Cells

            List<CellData> distTerrainCellsToUnload = new List<CellData>();

            // Every existing distant terrain not wanted this pass is unloaded. On a map change the
            // passed dictionary is empty, so nothing is queued here.
            foreach(KeyValuePair<CellData, GameObject> cell in distantTerrains) {
                if(!distTerrainCellsToLoad.Contains(cell.Key)) {
                    distTerrainCellsToUnload.Add(cell.Key);
                }
            }
            #endregion

            #region Skip Cells
            //Cells That are loaded or asynchrinously loading should be skipped
            for(int i = 0; i < distTerrainCellsAmount; i++) { //New Distant Cells
                // Wanted cells that already have a distant terrain are dropped so they are not
                // loaded twice. This runs after the unload pass, which needs the full wanted set.
                CellData cell = map.GetCellByGridPosition(distTerrainCells[i]);
                if(cell == null) continue;
                if(distantTerrains.ContainsKey(cell)) distTerrainCellsToLoad.Remove(cell);
            }

            #endregion

            #region Load Edge Tiles

            for(int i = 0; i < edgeTileCellsAmount; i++) {
                edgeTileCellsToLoad.Add(edgeTileCells[i]);
            }

            #endregion
            #region Unload Edge Tiles

            List<Vector2Int> edgeTileCellsToUnload = new List<Vector2Int>();
            // Existing edge tiles are compared only when scanning the loaded map. For a new map
            // they belong to the old one and are queued by UnloadCurrentMap instead.
            bool edgeTilesBelongToMap = map == WorldManager.instance.loadedMap;

            foreach(KeyValuePair<Vector2Int, GameObject> tile in WorldManager.instance.edgeTiles) {
                if(edgeTilesBelongToMap && !edgeTileCellsToLoad.Contains(tile.Key)) {
                    edgeTileCellsToUnload.Add(tile.Key);
                }
            }

            #endregion

            #region Skip Edge Tiles

            for(int i = 0; i < edgeTileCellsAmount; i++) {
                if(edgeTilesBelongToMap && WorldManager.instance.edgeTiles.ContainsKey(edgeTileCells[i]))
                    edgeTileCellsToLoad.Remove(edgeTileCells[i]);
            }

            #endregion

            #region Stream Cells

            // Queue order: cell unloads, cell loads, distant loads, distant unloads, edge tile
            // loads, edge tile unloads, then a loading screen task with false.
            foreach(CellData cell in cellsToUnload) {
                streamQueue.AddTask(new UnloadCellTask(cell, false));
            }

            foreach(CellData cell in loadCellsToLoad) {
                streamQueue.AddTask(new LoadCellTask(cell));
            }

            foreach(CellData cell in distTerrainCellsToLoad) {
                streamQueue.AddTask(new LoadDistantCellTask(cell));
            }

            foreach(CellData cell in distTerrainCellsToUnload) {
                streamQueue.AddTask(new UnloadDistantCellTask(cell));
            }

            foreach(Vector2Int tile in edgeTileCellsToLoad) {
                streamQueue.AddTask(new LoadEdgeTileTask(map, tile));
            }

            foreach(Vector2Int tile in edgeTileCellsToUnload) {
                streamQueue.AddTask(new UnloadEdgeTileTask(map, tile));
            }


            streamQueue.AddTask(new LoadingScreenTask(false));

            // On the first pass this task goes in behind every task queued above.
            if(!LoadedInitialCells) {
                streamQueue.AddTask(new SetLoadedInitialCellsTrueTask());
            }

            #endregion

            return true;
        }

        /// <summary>
        /// A count of -1 scans the whole array. Equals is used, so Vector2Int values compare by
        /// their components.
        /// </summary>
        private bool ArrayContains<T>(T[] array, T value, int count = -1) {
            if(count == -1) count = array.Length;
            for(int i = 0; i < count; i++) {
                if(array[i].Equals(value)) return true;
            }
            return false;
        }
    }
}
