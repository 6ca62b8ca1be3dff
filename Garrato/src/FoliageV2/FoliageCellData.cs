/*
 * Keeps one foliage cell's tree and grass instances as a ScriptableObject, grouped in outer lists
 * indexed by asset ID, one bucket per asset. Only the two Get methods grow those outer lists. The
 * add, clear and remove calls index a bucket directly, so each needs an earlier Get for the same
 * asset index.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UIElements;

namespace Garrato.FoliageV2
{
    public class FoliageCellData : ScriptableObject
    {

        [UnityEngine.SerializeField]
        List<TreeAssetInstances> treeInstances;

        [UnityEngine.SerializeField]
        List<GrassAssetInstances> grassInstances;


        public List<TreeFoliageInstance> GetTreeInstanceList(int asset)
        {
            // Pads the list with empty buckets until the index exists: with Count 2 and asset 4,
            // three buckets are added for indices 2, 3 and 4.
            while (treeInstances.Count <= asset)
            {
                treeInstances.Add(new TreeAssetInstances());
            }
            return treeInstances[asset].instances;
        }

        public void RemoveTreeInstances(int asset)
        {
            // Empties the bucket but keeps it, so later asset indices keep their positions.
            treeInstances[asset].instances.Clear();
        }

        public void AddTrees(int asset, List<TreeFoliageInstance> insts)
        {
            treeInstances[asset].instances.AddRange(insts);
        }

        public void RemoveTree(int asset, TreeFoliageInstance inst)
        {
            // List.Remove drops only the first matching entry and does nothing if none is found.
            treeInstances[asset].instances.Remove(inst);
        }


        public List<GrassFoliageInstance> GetGrassInstanceList(int asset)
        {
            while (grassInstances.Count <= asset)
            {
                grassInstances.Add(new GrassAssetInstances());
            }
            return grassInstances[asset].instances;
        }

        public void RemoveGrass(int asset, GrassFoliageInstance inst)
        {
            grassInstances[asset].instances.Remove(inst);
        }

        [System.Serializable]
        public class TreeAssetInstances
        {
            public List<TreeFoliageInstance> instances = new List<TreeFoliageInstance>();

        }
        [System.Serializable]
        public class GrassAssetInstances
        {
            public List<GrassFoliageInstance> instances = new List<GrassFoliageInstance>();

        }

    }
}
