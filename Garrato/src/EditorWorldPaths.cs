using Pinwheel.Griffin;
using UnityEditor;
using UnityEngine;
using UnityEngine.AI;

namespace Garrato
{
	/// <summary>
	/// Builds project-relative asset paths for worlds, maps and cells, each nested under its
	/// parent's directory, for example "Assets/World/w1/Maps/m1/Cells/c1/cell_c1.unity".
	/// </summary>
	public class EditorWorldPaths
	{
		/// <summary>
		/// Root folder for every world, ending in a slash so ids can be appended directly.
		/// </summary>
		public static string GetWorldBasePath()
		{
			return "Assets/World/";
		}
		
		/// <summary>
		/// Returns the directory with a trailing slash, for example "w1" gives "Assets/World/w1/".
		/// </summary>
		public static string GetWorldDirectory(string worldId)
		{
			return GetWorldBasePath() + worldId + "/";
		}

		/// <summary>
		/// Every overload that takes a data object returns null on a null argument instead of
		/// throwing.
		/// </summary>
		public static string GetWorldDirectory(WorldData world)
		{
			if (world == null)
				return null;
			
			return GetWorldDirectory(world.id);
		}
		
		/// <summary>
		/// The path to the world data of a specific world.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetWorldDataPath(string world)
		{
			// For example, "w1" gives "Assets/World/w1/data_w1.asset".
			return GetWorldDirectory(world) + "data_" + world + ".asset";
		}
		
		public static string GetWorldDataPath(WorldData world)
		{
			if (world == null)
				return null;
			
			return GetWorldDataPath(world.id);
		}

		/// <summary>
		/// The path to the world scene of a specific world.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetWorldScenePath(string world)
		{
			// Built from the base path rather than GetWorldDirectory, but yields the same folder,
			// for example "Assets/World/w1/world_w1.unity".
			return GetWorldBasePath() + world + "/world_" + world + ".unity";
		}
		
		public static string GetWorldScenePath(WorldData world)
		{
			if (world == null)
				return null;
			
			return GetWorldScenePath(world.id);
		}

		/// <summary>
		/// The path to the directory of a specific global map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetMapDirectory(string map, string world)
		{
			// Unlike the world directory, this has no trailing slash, so every caller appends one
			// before the file name.
			return GetWorldDirectory(world) + "Maps/" + map;
		}
		
		public static string GetMapDirectory(MapData map)
		{
			if (map == null)
				return null;
			
			// A non-null map with a null worldData throws here; the null check covers only the map
			// itself.
			return GetMapDirectory(map.id, map.worldData.id);
		}

		/// <summary>
		/// The path to the map data of a specific global map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetMapDataPath(string map, string world)
		{
			return GetMapDirectory(map, world) + "/mapdata_" + map + ".asset";
		}
		
		public static string GetMapDataPath(MapData map)
		{
			if (map == null)
				return null;
			
			return GetMapDataPath(map.id, map.worldData.id);
		}

		/// <summary>
		/// The path to the generated map assets of a specific global map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetMapGeneratedAssetsPath(string map, string world)
		{
			// The "Resources" folder lets this asset load through Resources.Load at runtime by its
			// bare file name.
			return GetMapDirectory(map, world) + "/Resources/generatedassets_" + map + ".asset";
		}
		
		public static string GetMapGeneratedAssetsPath(MapData map)
		{
			if (map == null)
				return null;
			
			return GetMapGeneratedAssetsPath(map.id, map.worldData.id);
		}

		/// <summary>
		/// The path to the records of a specific global map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetMapRecordTablePath(string map, string world)
		{
			return GetMapDirectory(map, world) + "/records_" + map + ".asset";
		}
		
		public static string GetMapRecordTablePath(MapData map)
		{
			if (map == null)
				return null;
			
			return GetMapRecordTablePath(map.id, map.worldData.id);
		}

		/// <summary>
		/// The path to the map scene of a specific global map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetMapScenePath(string map, string world)
		{
			return GetMapDirectory(map, world) + "/map_" + map + ".unity";
		}
		
		public static string GetMapScenePath(MapData map)
		{
			if (map == null)
				return null;
			
			return GetMapScenePath(map.id, map.worldData.id);
		}

		/// <summary>
		/// The path to the directory of a specific global map's chunks.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetMapCellDirectory(string map, string world)
		{
			// Matches the parent of GetCellDirectory, which appends "/Cells/" plus the cell id.
			return GetMapDirectory(map, world) + "/Cells/";
		}
	
		public static string GetMapCellDirectory(MapData map)
		{
			if (map == null)
				return null;
			
			return GetMapCellDirectory(map.id, map.worldData.id);
		}

		/// <summary>
		/// The path to the distance texture of a specific local map. 
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellDistanceTerrainTexturePath(string map, string world)
		{
			// One texture per map, shared by all of its cells, despite the per-cell method name.
			return GetMapDirectory(map, world) + "/mapdistant_stitched.png";
		}
		
		public static string GetCellDistanceTerrainTexturePath(MapData map)
		{
			if (map == null)
				return null;
			
			return GetCellDistanceTerrainTexturePath(map.id, map.worldData.id);
		}

		/// <summary>
		/// The path to the distance material of a specific local map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellDistanceTerrainMaterialPath(string map, string world)
		{
			return GetMapDirectory(map, world) + "/mapdistant_stitched.mat";
		}
		
		public static string GetCellDistanceTerrainMaterialPath(MapData map)
		{
			if (map == null)
				return null;
			
			return GetCellDistanceTerrainMaterialPath(map.id, map.worldData.id);
		}


		/// <summary>
		/// The path to the specific hunk of map preview data of a specific global map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetMapPreviewHunkDataPath(string map, int part, string world)
		{
			// The part index goes straight into the file name, for example part 3 gives
			// "mappreview_stitched_3.png".
			return GetMapDirectory(map, world) + "/mappreview_stitched_" + part + ".png";
		}
		
		public static string GetMapPreviewHunkDataPath(MapData map, int part)
		{
			if (map == null)
				return null;
			
			return GetMapPreviewHunkDataPath(map.id, part, map.worldData.id);
		}

		/// <summary>
		/// The path to the specific hunk of map preview data of a specific global map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetMapPreviewHunkEditorDataPath(string map, int part, string world)
		{
			// Editor preview parts use an "_editor_" infix so they never collide with the runtime
			// parts.
			return GetMapDirectory(map, world) + "/mappreview_stitched_editor_" + part + ".png";
		}
		
		public static string GetMapPreviewHunkEditorDataPath(MapData map, int part)
		{
			if (map == null)
				return null;
			
			return GetMapPreviewHunkEditorDataPath(map.id, part, map.worldData.id);
		}

		/// <summary>
		/// The path to the color map preview data of a specific global map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetFullEditorMapPreviewDataPath(string map, string world)
		{
			// The single full editor preview; its name differs from the per-part files only by the
			// missing index suffix.
			return GetMapDirectory(map, world) + "/mappreview_stitched_editor.png";
		}
		
		public static string GetEditorMapPreviewDataPath(MapData map)
		{
			if (map == null)
				return null;
			
			return GetFullEditorMapPreviewDataPath(map.id, map.worldData.id);
		}
		
		public static string GetEdgePreviewDataPath(string map, string world)
		{
			return GetMapDirectory(map, world) + "/edgepreview_stitched.png";
		}
		
		public static string GetEdgePreviewDataPath(MapData map)
		{
			if (map == null)
				return null;
			
			return GetEdgePreviewDataPath(map.id, map.worldData.id);
		}

		/// <summary>
		/// The path to the directory of a specific local map's chunks.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellDirectory(string cell, string map, string world)
		{
			return GetMapDirectory(map, world) + "/Cells/" + cell;
		}
		
		public static string GetCellDirectory(CellData cell)
		{
			if (cell == null)
				return null;
			
			// Needs cell.map and cell.map.worldData set; only the cell itself is null-checked.
			return GetCellDirectory(cell.id, cell.map.id, cell.map.worldData.id);
		}

		/// <summary>
		/// The path to the scene of a specific local map's chunk.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellScenePath(string cell, string map, string world)
		{
			return GetCellDirectory(cell, map, world) + "/cell_" + cell + ".unity";
		}
		
		public static string GetCellScenePath(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellScenePath(cell.id, cell.map.id, cell.map.worldData.id);
		}

		/// <summary>
		/// The path to the prefab of a specific local map's chunk.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellPrefabPath_Default(string cell, string map, string world)
		{
			return GetCellDirectory(cell, map, world) + "/cellprefab_" + cell + ".prefab";
		}
		
		public static string GetCellPrefabPath_Default(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellPrefabPath_Default(cell.id, cell.map.id, cell.map.worldData.id);
		}
		
		public static string GetCellPrefabPath_Resources(string cell, string map, string world)
		{
			// The Resources copy of the cell prefab, for loading by name at runtime; the default
			// prefab path sits one folder up.
			return GetCellDirectory(cell, map, world) + "/Resources/cellprefab_" + cell + ".prefab";
		}
		
		public static string GetCellPrefabPath_Resources(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellPrefabPath_Resources(cell.id, cell.map.id, cell.map.worldData.id);
		}

		/// <summary>
		/// The path to the data of a specific local map's chunk.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellDataPath(string cell, string map, string world)
		{
			return GetCellDirectory(cell, map, world) + "/data_" + cell + ".asset";
		}
		
		public static string GetCellDataPath(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellDataPath(cell.id, cell.map.id, cell.map.worldData.id);
		}

		/// <summary>
		/// The path to the preview data of a specific local map's chunk.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellPreviewDataPath(string cell, string map, string world)
		{
			return GetCellDirectory(cell, map, world) + "/cellpreview_" + cell + ".png";
		}
		
		public static string GetCellPreviewDataPath(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellPreviewDataPath(cell.id, cell.map.id, cell.map.worldData.id);
		}

		/// <summary>
		/// The path to the distance terrains of a specific local map's chunk.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellDistanceTerrainPath(string cell, string map, string world)
		{
			return GetCellDirectory(cell, map, world) + "/celldistant_" + cell + ".prefab";
		}
		
		public static string GetCellDistanceTerrainPath(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellDistanceTerrainPath(cell.id, cell.map.id, cell.map.worldData.id);
		}

		/// <summary>
		/// The path to the foliage data of a specific local map's chunk.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetFoliageDataPath(string cell, string map, string world)
		{
			return GetCellDirectory(cell, map, world) + "/foliagedata_" + cell + ".asset";
		}
		
		public static string GetFoliageDataPath(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetFoliageDataPath(cell.id, cell.map.id, cell.map.worldData.id);
		}

		/// <summary>
		/// The path to the record data of a specific local map's chunk.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellRecordPath(string cell, string map, string world)
		{
			return GetCellDirectory(cell, map, world) + "/cellrecords_" + cell + ".asset";
		}
		
		public static string GetCellRecordPath(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellRecordPath(cell.id, cell.map.id, cell.map.worldData.id);
		}

		/// <summary>
		/// The path to the terrain asset of a specific local map's chunk.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetCellTerrainPath(string cell, string map, string world)
		{
			return GetCellDirectory(cell, map, world) + "/terrain_" + cell + ".asset";
		}
		
		public static string GetCellTerrainPath(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellTerrainPath(cell.id, cell.map.id, cell.map.worldData.id);
		}
		
		public static string GetCellTerrainPolarisPath(string cell, string map, string world)
		{
			// The Polaris terrain data asset, kept apart from the plain terrain asset by its
			// "terraindata_" prefix.
			return GetCellDirectory(cell, map, world) + "/terraindata_" + cell + ".asset";
		}
		
		public static string GetCellTerrainPolarisPath(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellTerrainPolarisPath(cell.id, cell.map.id, cell.map.worldData.id);
		}
		
		public static string GetCellTerrainPolarisMaterialPath(string cell, string map, string world)
		{
			// Material for the Polaris terrain of this cell.
			return GetCellDirectory(cell, map, world) + "/terrainmat_" + cell + ".mat";
		}
		
		public static string GetCellTerrainPolarisMaterialPath(CellData cell)
		{
			if (cell == null)
				return null;
			
			return GetCellTerrainPolarisMaterialPath(cell.id, cell.map.id, cell.map.worldData.id);
		}


		/// <summary>
		/// The path to the overlay of a specific local map.
		/// </summary>
		/// <returns>A string containing the requested path.</returns>
		public static string GetMapOverlayPath(string map, string world)
		{
			// One overlay image per map, at the top of the map directory.
			return GetMapDirectory(map, world) + "/overlay.png";
		}
		
		public static string GetMapOverlayPath(MapData map)
		{
			if (map == null)
				return null;
			
			return GetMapOverlayPath(map.id, map.worldData.id);
		}
	}
}
