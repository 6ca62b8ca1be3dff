using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Everything WorldData.SaveGameState gathers for one save: the world scene's objects, one
    /// MapState per map, the record tables' states keyed by table name, the world date and where
    /// the player stood.
    /// </summary>
    [Serializable]
    public class WorldState
    {
        public string id;
        public SceneState world;
        public List<MapState> maps = new List<MapState>();
        /// <summary>
        /// The result of MasterRecordTable.SaveTableStates, fed back to LoadTableStates.
        /// </summary>
        public Dictionary<string, object> recordStates = new Dictionary<string, object>();
        public WorldDate date;
        public Vector3 playerLocation;
        public string playerMapId;

        public MapState GetMapState(string mapId)
        {
            if (maps == null) return null;
            foreach (MapState map in maps)
            {
                if (map != null && map.id == mapId)
                {
                    return map;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the stored state with the same id, so each map appears at most once.
        /// </summary>
        public void SetMapState(MapState mapState)
        {
            if (maps == null) maps = new List<MapState>();
            for (int i = 0; i < maps.Count; i++)
            {
                if (maps[i] != null && maps[i].id == mapState.id)
                {
                    maps[i] = mapState;
                    return;
                }
            }
            maps.Add(mapState);
        }
    }
}
