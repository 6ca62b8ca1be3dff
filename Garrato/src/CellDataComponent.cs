/*
 * Scene-side counterpart of a CellData: Awake links the asset back to this component, UpdateName
 * gives the object the "cell_" + id name that CellData.PrepareForPreview searches for, and a gizmo
 * outlines the cell when the map allows empty cells.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Garrato
{
	public class CellDataComponent : MonoBehaviour
	{
		public CellData cellData;

		public PolarisTerrainChunk polarisTerrainChunk;
		public TerrainChunk terrainChunk;

		public GameObject lightProbeGroup;
		public GameObject oceanTerrain;
		public GameObject water;

		public void Awake()
		{
			cellData.runtimeData = this;
		}

		public void UpdateName()
		{
			name = "cell_" + cellData.id;
		}

		public void OnDrawGizmos()
		{
			if (cellData.map.mapSettings.allowEmptyCells)
			{
				float halfCellSize = cellData.map.mapSettings.cellSize / 2;
				float cellSize = cellData.map.mapSettings.cellSize;

				// draw the procedural rect
				Gizmos.color = Color.black;

				// Flat square centred on the cell at the map's water offset height.
				Gizmos.DrawWireCube(cellData.GetWorldPosition() + new Vector3(halfCellSize, cellData.map.mapSettings.waterOffset.y, halfCellSize), new Vector3(cellSize, 0, cellSize));
			}
		}
	}
}
