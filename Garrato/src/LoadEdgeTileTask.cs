/*
 * Stream task that places one edge tile of a map at a grid position. It instantiates the map's
 * edge-tile prefab, moves it to that grid cell's global position, and records it in the world
 * manager's edgeTiles and edgeTileCells. All of the work happens in OnStart, and OnUpdate finishes
 * at once.
 */
using UnityEngine;

namespace Garrato
{
    public class LoadEdgeTileTask : StreamTask
    {
        private Vector2Int gridPosition;
        private MapData map;

        public LoadEdgeTileTask(MapData map, Vector2Int gridPosition)
        {
            this.gridPosition = gridPosition;
            this.map = map;
        }

        public override int GetPriority()
        {
            return 100;
        }

        public override void OnStart()
        {
            // Does nothing when a tile already exists at that position or when the map has no
            // edge-tile prefab.
            if (!WorldManager.instance.edgeTiles.ContainsKey(gridPosition) && map.mapSettings.distantEdgeTilePrefab != null)
            {
                GameObject loadedInstance = GameObject.Instantiate(map.mapSettings.distantEdgeTilePrefab, Vector3.zero, new Quaternion(), WorldManager.instance.transform);
                loadedInstance.transform.position = map.GridPositionToGlobalPosition(new Vector2(gridPosition.x, gridPosition.y));
                WorldManager.instance.edgeTiles[gridPosition] = loadedInstance;
                WorldManager.instance.edgeTileCells.Add(gridPosition);
            }
        }

        public override bool OnUpdate()
        {
            return true;
        }
    }
}
