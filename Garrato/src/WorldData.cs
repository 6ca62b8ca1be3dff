using System;
using System.Collections.Generic;
using UnityEngine;
using Garrato.RecordSystem;
using Garrato.Sky;

namespace Garrato
{
    /// <summary>
    /// The world asset: its maps, its record tables and its streaming settings. At runtime it also
    /// holds the state of the current game, loaded from a save or built up while playing, which
    /// SaveGameState turns into a WorldState.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Single/World")]
    public class WorldData : ScriptableObject
    {
        /// <summary>
        /// How cells are brought in: from the prefabs referenced by the generated map assets, as
        /// additive cell scenes, or from Resources.
        /// </summary>
        public enum WorldStreamingMode
        {
            directReferences,
            singleSceneAdditive,
            resources
        }

        /// <summary>
        /// Names the world scene ("world_" + id) and the Resources folder of the world's cells.
        /// </summary>
        public string id;
        public List<MapData> maps = new List<MapData>();
        public MasterRecordTable masterRecordTable;
        public WorldStreamingMode streamingMode = WorldStreamingMode.directReferences;

        [Header("NPC Streaming")]
        /// <summary>
        /// NPC records closer to the camera than this spawn their character; they despawn again
        /// beyond npcDespawnDistance, which should be larger so they don't flicker at the edge.
        /// </summary>
        public float npcSpawnDistance = 100;
        public float npcDespawnDistance = 120;

        public DefaultAssets defaultAssets = new DefaultAssets();

        /// <summary>
        /// The state of the game being played: the loaded save, or a fresh state for a new game.
        /// Map states are written back into it as maps unload.
        /// </summary>
        [NonSerialized] private WorldState currentState;

        public MapData GetMapById(string mapId)
        {
            if (maps == null) return null;
            foreach (MapData map in maps)
            {
                if (map != null && map.id == mapId)
                {
                    return map;
                }
            }
            return null;
        }

        #region save

        /// <summary>
        /// Runtime only. Saves the world scene, the loaded map with its loaded cells, keeps the
        /// stored state of every other map, then the record tables, the date and the player's
        /// position.
        /// </summary>
        public WorldState SaveGameState()
        {
            if (currentState == null)
            {
                currentState = new WorldState();
            }

            WorldState state = new WorldState();
            state.id = id;

            SceneSaver worldSaver = WorldManager.instance != null ? WorldManager.instance.GetSceneSaver(id) : null;
            state.world = worldSaver != null ? worldSaver.SaveObjectData(SaveReason.SaveFile) : null;
            // A world scene without saveable objects yields no state; an empty one keeps readers
            // such as SaveAnalyzer simple.
            if (state.world == null)
            {
                state.world = new SceneState { id = id };
            }

            MapData loadedMap = WorldManager.instance != null ? WorldManager.instance.loadedMap : null;
            foreach (MapData map in maps)
            {
                if (map == null) continue;

                MapState mapState;
                if (map == loadedMap)
                {
                    mapState = map.SaveMapState();
                }
                else
                {
                    mapState = currentState.GetMapState(map.id) ?? map.savedData;
                }
                if (mapState == null) continue;

                mapState.id = map.id;
                if (mapState.sceneState == null)
                {
                    mapState.sceneState = new SceneState { id = map.id };
                }
                state.SetMapState(mapState);
            }

            if (masterRecordTable != null)
            {
                state.recordStates = masterRecordTable.SaveTableStates() ?? new Dictionary<string, object>();
            }

            if (TimeManager.Instance != null && TimeManager.Instance.currentDate != null)
            {
                state.date = new WorldDate(TimeManager.Instance.currentDate);
            }

            if (PlayerCharacter.instance != null)
            {
                state.playerLocation = PlayerCharacter.instance.transform.position;
            }
            else
            {
                state.playerLocation = currentState.playerLocation;
            }
            state.playerMapId = WorldManager.instance != null && WorldManager.instance.currentMap != null
                ? WorldManager.instance.currentMap.id
                : currentState.playerMapId;

            currentState = state;
            return state;
        }

        /// <summary>
        /// Applies a saved game; null starts a new game with empty map states and the record
        /// tables as they are. Maps get their state when they load (LoadMapState).
        /// </summary>
        public void LoadGameState(WorldState state)
        {
            if (state == null)
            {
                ClearSaveCache();
                currentState = new WorldState { id = id };
                // A new game keeps the date set on the TimeManager, or starts at day 0.
                if (TimeManager.Instance != null && TimeManager.Instance.currentDate == null)
                {
                    TimeManager.Instance.SetDate(new WorldDate());
                }
                LoadWorldScene(null);
                return;
            }

            currentState = state;

            foreach (MapData map in maps)
            {
                if (map == null) continue;
                MapState mapState = state.GetMapState(map.id);
                map.savedData = mapState ?? new MapState { id = map.id };
            }

            if (masterRecordTable != null && state.recordStates != null)
            {
                masterRecordTable.LoadTableStates(state.recordStates);
            }

            if (state.date != null && TimeManager.Instance != null)
            {
                TimeManager.Instance.SetDate(new WorldDate(state.date));
            }

            LoadWorldScene(state.world);
        }

        /// <summary>
        /// Loads the world scene's objects when its saver exists; a null state creates them fresh.
        /// </summary>
        private void LoadWorldScene(SceneState sceneState)
        {
            if (WorldManager.instance == null) return;
            SceneSaver worldSaver = WorldManager.instance.GetSceneSaver(id);
            if (worldSaver != null)
            {
                worldSaver.LoadObjectData(sceneState, SaveReason.SaveFile);
            }
        }

        /// <summary>
        /// Called before a map unloads: its objects, loaded cells and weather go into the game's
        /// state so LoadMapState can bring them back.
        /// </summary>
        public void SaveMapState(MapData map)
        {
            if (map == null) return;
            if (currentState == null)
            {
                currentState = new WorldState { id = id };
            }
            MapState mapState = map.SaveMapState();
            mapState.id = map.id;
            currentState.SetMapState(mapState);
        }

        /// <summary>
        /// Called once a map's scene has loaded. A map without a stored state (or whose weather
        /// was never saved) has its scene objects and weather created fresh.
        /// </summary>
        public void LoadMapState(MapData map)
        {
            if (map == null) return;

            MapState mapState = currentState != null ? currentState.GetMapState(map.id) : null;

            if (mapState != null && (mapState.weatherState != null || WeatherManager.instance == null))
            {
                map.LoadMapState(mapState);
                return;
            }

            map.savedData = mapState ?? new MapState { id = map.id };

            SceneSaver mapSaver = WorldManager.instance.GetSceneSaver(map.id);
            if (mapSaver != null)
            {
                mapSaver.LoadObjectData(map.savedData.sceneState, SaveReason.SaveFile);
            }
            foreach (CellData cell in WorldManager.instance.loadedCells)
            {
                map.LoadCellState(cell, SaveReason.SaveFile);
            }
            map.CreateMapState();
        }

        /// <summary>
        /// Where the player stood in the loaded save; Vector3.zero ("no position") for a new game.
        /// </summary>
        public Vector3 GetSavedPlayerLocation()
        {
            if (currentState == null)
            {
                return Vector3.zero;
            }
            return currentState.playerLocation;
        }

        /// <summary>
        /// Forgets the game's state and every map's saved cells, scenes and weather.
        /// </summary>
        public void ClearSaveCache()
        {
            currentState = null;
            if (maps == null) return;
            foreach (MapData map in maps)
            {
                if (map != null)
                {
                    map.ClearSaveCache();
                }
            }
        }

        #endregion save
    }
}
