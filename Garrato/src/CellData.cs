/*
 * Describes one square of a grid map as an asset: its id, settings, owning map, grid position,
 * four neighbor links and foliage and record-table references, plus a runtime link to the scene
 * component that represents it. World-space helpers turn the grid position into a corner by adding
 * the map's grid offset and multiplying by the cell size, and the bounds and containment tests all
 * build on that corner. Save and load calls look up a scene saver by this cell's id through the
 * world manager and forward to it, logging an error when none exists.
 */
using System;
using UnityEngine;
using Garrato.RecordSystem;
using Garrato.FoliageV2;

namespace Garrato
{
	[Serializable]
	public class CellData : ScriptableObject
	{
		/// <summary>
		/// Used to find the scene object named "cell_" + id and the scene saver for this cell.
		/// </summary>
		public string id;
		public CellSettings cellSettings = new CellSettings();
		public MapData map;
		public Vector2 gridPosition;
		public CellData neighborLeft;
		public CellData neighborTop;
		public CellData neighborRight;
		public CellData neighborBottom;

		public FoliageCellData foliageCellData;

		public CellRecordTableAsset recordTable;

		/// <summary>
		/// Not serialized; filled in when the matching CellDataComponent runs Awake.
		/// </summary>
		[NonSerialized]
		public CellDataComponent runtimeData;

		#region Functions
		/// <summary>
		/// Quietly does nothing if the scene object, its CellDataComponent or its terrain chunk is
		/// missing; otherwise turns off instanced terrain drawing for that cell.
		/// </summary>
		public void PrepareForPreview()
		{
			GameObject cell = GameObject.Find("cell_" + id);

			if (cell == null)
				return;

			var dataComponent = cell.GetComponent<CellDataComponent>();

			if (dataComponent == null || dataComponent.terrainChunk == null)
				return;

			dataComponent.terrainChunk.terrain.drawInstanced = false;
		}

		/// <summary>
		/// Returns false when the map has no generated assets, whatever the streaming mode;
		/// otherwise true in resources mode, or in directReferences mode when a prefab exists for
		/// this cell.
		/// </summary>
		public bool EnablePrefabMode()
		{
			if (map.GeneratedMapAssets == null)
				return false;

			bool hasPrefab = map.GeneratedMapAssets.GetCellPrefab(this) != null && map.worldData.streamingMode == WorldData.WorldStreamingMode.directReferences;
			bool useMakeshift = false;
			bool useResources = map.worldData.streamingMode == WorldData.WorldStreamingMode.resources;

			if (!useMakeshift && !hasPrefab && !useResources)
				return false;

			return true;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The casts truncate toward zero, so (2.7, -1.5) reads as (2, -1).
		/// </summary>
		public Vector2Int GridPositionInt
		{
			get => new Vector2Int((int)gridPosition.x, (int)gridPosition.y);
			set { gridPosition.x = value.x; gridPosition.y = value.y; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Lookup order is the cell's own region, then the map's default region, then null.
		/// </summary>
		public Region GetRegion()
		{
			if (cellSettings.region != null)
				return cellSettings.region;
			else if (map.mapSettings.defaultRegion != null)
				return map.mapSettings.defaultRegion;

			return null;
		}

		public void SetNeighbors(CellData left, CellData top, CellData right, CellData bottom)
		{
			neighborLeft = left;
			neighborTop = top;
			neighborRight = right;
			neighborBottom = bottom;
		}

		/// <summary>
		/// Any direction other than bottom, left or right falls through to the top neighbor.
		/// </summary>
		public CellData GetNeighbor(CellDirection direction)
		{
			if (direction == CellDirection.bottom) return neighborBottom;
			if (direction == CellDirection.left) return neighborLeft;
			if (direction == CellDirection.right) return neighborRight;
			return neighborTop;
		}

		/// <summary>
		/// Order is bottom, left, right, top; entries for missing neighbors are null.
		/// </summary>
		public CellData[] GetNeighbors() => new CellData[] { neighborBottom, neighborLeft, neighborRight, neighborTop };

		/// <summary>
		/// Asks the map by integer grid position and does not read the neighbor fields set above.
		/// </summary>
		public bool HasNeighbor(CellDirection direction, bool includeEmpty)
		{
			return map.CellHasNeighbor(GridPositionInt, direction, includeEmpty);
		}

		public SceneState SaveState(SaveReason reason)
		{
			SceneSaver s = WorldManager.instance.GetSceneSaver(id);

			if (s == null)
			{
				Debug.LogError("Cannot find SaveParent on cell " + id);
				return null;
			}

			return s.SaveObjectData(reason);
		}

		/// <summary>
		/// When no saver is found, onComplete still runs with null, so callers waiting on it are
		/// not left hanging.
		/// </summary>
		public void SaveStateAsync(SaveReason reason, Action<SceneState> onComplete)
		{
			SceneSaver s = WorldManager.instance.GetSceneSaver(id);

			if (s == null)
			{
				Debug.LogError("Cannot find SaveParent on cell " + id);

				onComplete.Invoke(null);
				return;
			}

			s.SaveObjectDataAsync(reason, onComplete);
		}

		public void LoadState(SceneState cellData, SaveReason reason)
		{
			SceneSaver s = WorldManager.instance.GetSceneSaver(id);

			if (s == null)
			{
				Debug.LogError("Cannot find SaveParent on cell " + id);
				return;
			}

			s.LoadObjectData(cellData, reason);
		}

		/// <summary>
		/// When no saver is found this logs and returns without invoking onComplete.
		/// </summary>
		public void LoadStateAsync(SceneState state, SaveReason reason, Action onComplete)
		{
			SceneSaver s = WorldManager.instance.GetSceneSaver(id);

			if (s == null)
			{
				Debug.LogError("Cannot find SaveParent on cell " + id);
				return;
			}

			s.LoadObjectDataAsync(state, reason, onComplete);
		}

		/// <summary>
		/// Minimum corner at height 0; e.g. gridPosition (3,2), gridOffset (-5,-5), cellSize 100
		/// gives (-200, 0, -300).
		/// </summary>
		public Vector3 GetWorldPosition()
		{
			var x = (gridPosition.x + map.gridOffset.x) * map.mapSettings.cellSize;
			var y = 0;
			var z = (gridPosition.y + map.gridOffset.y) * map.mapSettings.cellSize;

			return new Vector3(x, y, z);
		}

		/// <summary>
		/// Same corner shifted by half a cell on X and Z; the example above gives (-150, 0, -250).
		/// </summary>
		public Vector3 GetWorldPositionCenter()
		{
			var x = (gridPosition.x + map.gridOffset.x) * map.mapSettings.cellSize;
			var y = 0;
			var z = (gridPosition.y + map.gridOffset.y) * map.mapSettings.cellSize;

			return new Vector3(x + map.mapSettings.cellSize / 2, y, z + (map.mapSettings.cellSize / 2));
		}

		/// <summary>
		/// Same formula for a grid position that has no CellData.
		/// </summary>
		public static Vector3 GetWorldPosition(Vector2 gridPosition, MapData map)
		{
			var x = (gridPosition.x + map.gridOffset.x) * map.mapSettings.cellSize;
			var y = 0;
			var z = (gridPosition.y + map.gridOffset.y) * map.mapSettings.cellSize;

			return new Vector3(x, y, z);
		}

		public Bounds GetBounds3D()
		{
			Bounds bounds = new Bounds();
			bounds.min = GetWorldPosition();
			// Box spans one cell on X and Z and rises 1000 units up from height 0.
			bounds.max = bounds.min + new Vector3(map.mapSettings.cellSize, 1000, map.mapSettings.cellSize); //A lot of height without it gaining to top of map
			return bounds;
		}

		/// <summary>
		/// Comparisons are strict, so a point exactly on an edge counts as outside; Y is ignored.
		/// </summary>
		public bool IsInside2D(Vector3 point)
		{
			var start = GetWorldPosition();

			if (point.x < start.x + map.mapSettings.cellSize && point.x > start.x && point.z < start.z + map.mapSettings.cellSize && point.z > start.z)
				return true;

			return false;
		}

		/// <summary>
		/// Tests only whether the cell's minimum corner lies within the bounds' XZ footprint, edges
		/// included, not the whole cell.
		/// </summary>
		public bool IsInside2D(Bounds bounds)
		{
			var pos = GetWorldPosition();

			if (pos.x > bounds.center.x + bounds.extents.x)
				return false;

			if (pos.z > bounds.center.z + bounds.extents.z)
				return false;

			if (pos.x < bounds.center.x - bounds.extents.x)
				return false;

			if (pos.z < bounds.center.z - bounds.extents.z)
				return false;

			return true;
		}

		/// <summary>
		/// Both axes must overlap; cells that only touch the bounds' edge count as not overlapping.
		/// </summary>
		public bool Overlaps2D(Bounds bounds)
		{
			var pos = GetWorldPosition();

			if (pos.x >= bounds.center.x + bounds.extents.x || pos.x + map.mapSettings.cellSize <= bounds.center.x - bounds.extents.x)
				return false;

			if (pos.z >= bounds.center.z + bounds.extents.z || pos.z + map.mapSettings.cellSize <= bounds.center.z - bounds.extents.z)
				return false;

			return true;
		}

		public bool Overlaps2D(Rect rect)
		{
			var start = GetWorldPosition();

			// The rect's y axis is compared against world Z.
			if (rect.x < start.x + map.mapSettings.cellSize && rect.x + rect.width > start.x && rect.y < start.z + map.mapSettings.cellSize && (rect.y + rect.height) > start.z)
				return true;

			return false;
		}
		#endregion
	}

	/// <summary>
	/// Per-cell counters, each a plain int starting at 0.
	/// </summary>
	[Serializable]
	public class CellStats
	{
		public int staticMeshCount;
		public int dynamicMeshCount;
		public int staticMaterialCount;
		public int shadowMeshCount;
		public int totalVertexCount;
		public int distantMeshCount;
		public int superDistantMeshCount;

		public int colliderCount;
		public int meshColliderCount;
		public int meshColliderDirectCount;
		public int meshColliderVertexCount;

		public int lightCount;
		public int importantLightCount;
		public int combinedLightRadius;
		public int shadowLightCount;

		public int npcSpawnerCount;
		public int npcRecordCount;
		public int itemSpawnerCount;
	}
}
