using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Removes the edge tile at one grid position, both the object and its entry in the edge-tile
    /// bookkeeping.
    /// </summary>
    public class UnloadEdgeTileTask : StreamTask
    {
        private Vector2Int gridPosition;
        private MapData map;

        public UnloadEdgeTileTask(MapData map, Vector2Int gridPosition)
        {
            this.gridPosition = gridPosition;
            this.map = map;
        }

        public override int GetPriority()
        {
            // A tile of the map being left goes before the new map loads, as the new map's tiles
            // may take the same grid positions.
            return map == WorldManager.instance.loadedMap ? -50 : 1100;
        }

        public override void OnStart()
        {
            if (WorldManager.instance.edgeTiles.ContainsKey(gridPosition))
            {
                // The key can stay after its object was destroyed elsewhere, so the entry is
                // dropped even when the object is gone.
                if (WorldManager.instance.edgeTiles[gridPosition] != null)
                {
                    GameObject.Destroy(WorldManager.instance.edgeTiles[gridPosition]);
                }
                WorldManager.instance.edgeTiles.Remove(gridPosition);
                WorldManager.instance.edgeTileCells.Remove(gridPosition);
            }
        }

        public override bool OnUpdate()
        {
            return true;
        }
    }
}
