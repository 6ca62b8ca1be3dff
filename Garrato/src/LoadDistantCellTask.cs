/*
 * Stream task that shows the distant-terrain object of one cell when the world manager has none
 * for it yet. It reuses a pooled instance when the map pools them, or else instantiates the map's
 * generated prefab under the world manager's transform, and then registers the result through
 * AddDistantCell. OnUpdate finishes one frame after OnStart.
 */
using UnityEngine;

namespace Garrato
{
    public class LoadDistantCellTask : StreamTask
    {
        private CellData cell;
        private bool waitedFrame = false;

        public LoadDistantCellTask(CellData cell)
        {
            this.cell = cell;
        }

        public override int GetPriority()
        {
            return 100;
        }

        public override void OnStart()
        {
            // When the cell is already registered, nothing happens, so a duplicate task does no
            // work.
            if (!WorldManager.instance.distantCellMeshes.ContainsKey(cell))
            {
                GameObject prefab = null;
                if (cell.map.GeneratedMapAssets != null)
                {
                    prefab = cell.map.GeneratedMapAssets.GetCellDistantPrefab(cell);
                }
                if (prefab != null)
                {
                    GameObject loadedInstance = null;
                    // Reactivates the cell's pooled instance instead of instantiating the prefab
                    // again.
                    if (cell.map.mapSettings.poolDistantTerrains && WorldManager.instance.pooledDistantCellMeshes.ContainsKey(cell))
                    {
                        loadedInstance = WorldManager.instance.pooledDistantCellMeshes[cell];
                        loadedInstance.SetActive(true);
                    }
                    // Still null when pooling is off or no pooled instance exists for this cell.
                    if (loadedInstance == null)
                    {
                        loadedInstance = GameObject.Instantiate(prefab, Vector3.zero, new Quaternion(), WorldManager.instance.transform);
                        // Pooling and static batching exclude each other here: an instance kept
                        // for pooling is never batched, and batching runs only on unpooled
                        // instances when the map asks for it.
                        if (cell.map.mapSettings.poolDistantTerrains) {
                            WorldManager.instance.pooledDistantCellMeshes[cell] = loadedInstance;
                        } else if(cell.map.mapSettings.staticBatchDistantTerrain) {
                            StaticBatchingUtility.Combine(loadedInstance);
                        }
                    }
                    WorldManager.instance.AddDistantCell(cell, loadedInstance, true);
                }
            }
        }

        public override bool OnUpdate()
        {
            // The first call returns false and the second returns true, so the task lasts one
            // extra frame after it starts.
            if(!waitedFrame) {
                waitedFrame = true;
                return false;
            }
            return true;
        }
    }
}
