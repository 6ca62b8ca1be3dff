/*
 * Holds the assets generated for one map: stitched preview texture parts with their positions and
 * scales, per-cell prefabs, distant-cell prefabs and terrain data, and navigation data. The three
 * per-cell lookups share one scheme. The cell's map turns the cell's integer grid position into a
 * list index, and an index outside the list's range returns null rather than throwing.
 */
using System.Collections.Generic;
using Pinwheel.Griffin;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class GeneratedMapAssets : ScriptableObject
    {
        public Texture2D[] stitchedMapTextureParts = new Texture2D[0];
        public Vector2Int[] stitchedMapTexturePartPositions = new Vector2Int[0];
        public Vector2Int[] stitchedMapTexturePartScales = new Vector2Int[0];
        public Vector2Int stitchedMapTextureNormalSize;
        public Vector2Int stitchedMapTexturePartSize;
        public Texture2D stitchedMapTextureEditor;

        public Color edgeMapChunkColor;

        /// <summary>
        /// Read by grid index: the entry for a cell sits at the index its map computes from the
        /// cell's grid position, as the lookups below expect.
        /// </summary>
        public List<GameObject> cellPrefabs = new List<GameObject>();
        public List<GameObject> distantCellPrefabs = new List<GameObject>();
        public List<GTerrainGeneratedData> generatedterrainData = new List<GTerrainGeneratedData>();
        
        public TextAsset navigationData;
        public GameObject navigationGeneratedLinkPrefab;
        public List<CellData> runtimeCellList;

		public GameObject GetCellPrefab(CellData cell)
		{
			// A null cell or a cell with no map throws here. The only failure the lookup handles
			// is an out-of-range index.
			int index = cell.map.GridPositionToIndex(cell.GridPositionInt);
			if(index >= 0 && index < cellPrefabs.Count)
				return cellPrefabs[index];

			return null;
		}

		public GameObject GetCellDistantPrefab(CellData cell)
		{
			int index = cell.map.GridPositionToIndex(cell.GridPositionInt);
			if(index >= 0 && index < distantCellPrefabs.Count)
				return distantCellPrefabs[index];

			return null;
		}
		
		public GTerrainGeneratedData GetCellTerrainData(CellData cell)
		{
			GTerrainGeneratedData result = null;
			int index = cell.map.GridPositionToIndex(cell.GridPositionInt);
			if(index >= 0 && index < generatedterrainData.Count)
				result = generatedterrainData[index];
			
			return result;
		}
	}
}
