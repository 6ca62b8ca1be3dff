/*
 * Describes one map of a world as a ScriptableObject: a rectangular grid of cells stored as one
 * flat list, where the cell at (x, y) sits at index x * gridSize.y + y, placed in world space by
 * gridOffset and mapSettings.cellSize. Grid and world conversion helpers, radius and box queries,
 * and the nearest-cell ring search resolve positions against that list, mostly through
 * GetCellByGridPosition, which returns null off the grid. Outside the editor the cell list comes
 * from a GeneratedMapAssets resource loaded by id on first use. MapState holds the map's save
 * data: per-cell SceneState entries keyed by id plus map-scene and weather state, written and read
 * by the save region for WorldManager's loaded cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Garrato.Sky;
using Garrato.Utilities;

namespace Garrato
{
    // DON'T Add roots on this script, it's used to move gameobjects to a certain cell
    [System.Serializable]
    public class MapData : ScriptableObject
    {
        /// <summary>
        /// Key for this map: it names the generatedassets_ resource, the map's own SceneSaver in
        /// WorldManager, and the map folder in the cell asset and scene paths.
        /// </summary>
        public string id;
        public bool loaded = false;
        public WorldData worldData;
        /// <summary>
        /// Supplies cellSize, which every grid/world conversion below divides or multiplies by.
        /// </summary>
        public MapSettings mapSettings;

        [Header("Positioning")]
        public Vector2Int gridOffset;
        /// <summary>
        /// Number of columns (x) and rows (y); with the flat index x * gridSize.y + y, the cell
        /// list is expected to hold gridSize.x * gridSize.y slots, some of which may be null.
        /// </summary>
        public Vector2Int gridSize;

        [Header("Locations")]
        public List<Location> locations;
        public List<MainMenuLocation> mainMenuLocations;
        public MainMenuLocation mainMenuDemoLocation;

        /// <summary>
        /// In-memory save cache for this map. SaveCellState writes into it and LoadCellState reads
        /// from it, so entries for cells that are no longer loaded survive until Init,
        /// ClearSaveCache or LoadMapState replaces the whole object.
        /// </summary>
        [NonSerialized] public MapState savedData = new MapState();

        public GameObject terrainCellsPrefab;

        /// <summary>
        /// Outside the editor, returns the generated asset's runtime list, or a fresh empty list
        /// with an error logged when the asset or its list is missing; in the editor it returns
        /// null.
        /// </summary>
        public List<CellData> cells
        {
            get
            {
                if (!Application.isEditor)
                {
                    if (GeneratedMapAssets == null)
                    {
                        Debug.LogError("Generated Assets is null, this is required for build, severe issues will occur");
                        return new List<CellData>();
                    }
                    if (GeneratedMapAssets.runtimeCellList == null || GeneratedMapAssets.runtimeCellList.Count == 0)
                    {
                        Debug.LogError("Generated Assets's runtime cell list is empty, this is required for build, severe issues will occur");
                        return new List<CellData>();
                    }

                    return GeneratedMapAssets.runtimeCellList;
                }

                return null;
            }
        }

        private GeneratedMapAssets cachedGeneratedMapAssets;
        private List<CellData> cachedEditorCells;

        /// <summary>
        /// Loads the generatedassets_ + id resource on first access and caches it; a failed load
        /// leaves the cache null, so the next access calls Resources.Load again. Messages are
        /// logged only outside the editor.
        /// </summary>
        public GeneratedMapAssets GeneratedMapAssets
        {
            get
            {
                if (cachedGeneratedMapAssets == null)
                {
                    if (!Application.isEditor)
                    {
                        Debug.Log("Loading 'generatedassets_" + id + "'");
                    }
                    cachedGeneratedMapAssets = (GeneratedMapAssets)Resources.Load("generatedassets_" + id);
                    if (cachedGeneratedMapAssets == null && !Application.isEditor)
                    {
                        Debug.LogError("FAILED to Load 'generatedassets_" + id + "'");
                    }
                }
                return cachedGeneratedMapAssets;
            }
        }

        /// <summary>
        /// Discards any cached save data by starting a fresh MapState; ClearSaveCache does the
        /// same.
        /// </summary>
        public void Init()
        {
            savedData = new MapState();
        }

        /// <summary>
        /// Linear search returning the first location whose locationID matches, or null when none
        /// does.
        /// </summary>
        public Location GetLocationById(string id)
        {
            foreach (Location location in locations)
            {
                if (location.locationID == id)
                {
                    return location;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the menu location in priority order: the demo location in showcase mode, a new
        /// MainMenuLocation that is not in the list when the list is empty, the first entry when
        /// position is exactly Vector3.zero, otherwise the nearest entry by straight-line distance.
        /// </summary>
        public MainMenuLocation GetClosestMainMenuLocation(Vector3 position)
        {
            if (GarratoMaster.Instance.IsInShowcaseMode())
                return mainMenuDemoLocation;

            if (mainMenuLocations.Count == 0)
            {
                Debug.LogError("Could not find location for main menu");
                return new MainMenuLocation();
            }

            if (position == Vector3.zero)
                return mainMenuLocations[0];


            MainMenuLocation closestLocation = null;
            // -1 marks that nothing has been measured yet; the strict < keeps the earlier entry on
            // ties, so two locations both 5 units away return the one listed first.
            float closestDist = -1;
            foreach (MainMenuLocation location in mainMenuLocations)
            {
                float dist = Vector3.Distance(position, location.position);
                if (closestDist == -1 || dist < closestDist)
                {
                    closestDist = dist;
                    closestLocation = location;
                }
            }

            return closestLocation;
        }

        public void ClearSaveCache()
        {
            savedData = new MapState();
        }

        #region position utilitites


        /// <summary>
        /// Flattens a grid position into the cell list index. Example with gridSize (4, 3): (2, 1)
        /// gives 2 * 3 + 1 = 7.
        /// </summary>
        public int GridPositionToIndex(Vector2Int gridPosition)
        {
            return (gridPosition.x * gridSize.y) + gridPosition.y;
        }

        /// <summary>
        /// Inverse of GridPositionToIndex: with gridSize.y = 3, index 7 gives x = 7 / 3 = 2 and y =
        /// 7 % 3 = 1.
        /// </summary>
        public Vector2Int IndexToGridPosition(int index)
        {
            int x = Mathf.FloorToInt(index / gridSize.y);
            int y = index % gridSize.y;

            return new Vector2Int(x, y);
        }

        /// <summary>
        /// Returns the world position of the cell's minimum x/z corner at height 0. Example:
        /// cellSize 100, gridOffset (-2, 0), gridPos (3, 1) gives (100, 0, 100).
        /// </summary>
        public Vector3 GridPositionToGlobalPosition(Vector2 gridPos)
        {

            return new Vector3((((gridOffset.x + gridPos.x) * mapSettings.cellSize)),
                               0,
                               (((gridOffset.y + gridPos.y) * mapSettings.cellSize)));
        }

        /// <summary>
        /// Floors world x/z to whole cells, then subtracts gridOffset; the result is not clamped
        /// and may lie outside the grid. Example: cellSize 100, gridOffset (-2, 0), position (-50,
        /// 0, 130) gives floor(-0.5) + 2 = 1 and floor(1.3) - 0 = 1; flooring puts -50 in cell -1
        /// rather than 0.
        /// </summary>
        public Vector2Int GlobalPositionToGrid(Vector3 position)
        {
            Vector2Int values = new Vector2Int()
            {
                x = (int)(Mathf.Floor(position.x / mapSettings.cellSize) - gridOffset.x),
                y = (int)(Mathf.Floor(position.z / mapSettings.cellSize) - gridOffset.y)
            };
            return values;
        }

        /// <summary>
        /// Converts each cell's float gridPosition to integers by truncation, keeping input order
        /// and count.
        /// </summary>
        public List<Vector2Int> GetGridPositionsFromCells(List<CellData> cells)
        {
            List<Vector2Int> output = new List<Vector2Int>();

            foreach (CellData cell in cells)
            {
                output.Add(new Vector2Int((int)cell.gridPosition.x, (int)cell.gridPosition.y));
            }

            return output;
        }

        /// <summary>
        /// Returns one entry per input position in the same order; positions off the grid or over
        /// an empty slot yield null entries.
        /// </summary>
        public List<CellData> GetCellsFromGridPositions(List<Vector2Int> positions)
        {
            List<CellData> output = new List<CellData>();

            foreach (var point in positions)
            {
                output.Add(GetCellByGridPosition(point));
            }

            return output;
        }


        /// <summary>
        /// Filter for the radius scans: allPositions keeps every position in range; nullOnly keeps
        /// positions with no cell, which includes positions off the grid; noNull keeps only
        /// positions holding a cell; outOfBounds keeps only positions outside gridSize.
        /// </summary>
        public enum ScanMode
        {
            allPositions,
            nullOnly,
            noNull,
            outOfBounds,
        }

        /// <returns>Number of collected cells</returns>
        public int GetCellGridPositionsInDonut(Vector2Int[] buffer, Vector2 gridPosition, float outerRadius, float innerRadius, ScanMode scanMode = ScanMode.allPositions)
        {
            // Collects local grid positions (loop coordinate minus gridOffset) whose distance from
            // the truncated center is between innerRadius and outerRadius inclusive, filtered by
            // scanMode. Example: outer 2, inner 1 drops the center (distance 0) and keeps an
            // offset of (1, 1) at about 1.41. Returns the number written, at most buffer.Length.
            int amount = 0;
            // check every cell in square around position
            int square = Mathf.CeilToInt(outerRadius);
            // The loop covers 2 * square values per axis, from center - square up to center +
            // square - 1.
            for (int x = (int)gridPosition.x - square; x < (int)gridPosition.x + square; x++)
            {
                for (int y = (int)gridPosition.y - square; y < (int)gridPosition.y + square; y++)
                {
                    // Pre-filter before the distance test: noNull requires the flat index localX *
                    // gridSize.y + localY to fall inside the cell list, outOfBounds requires the
                    // local position to be outside gridSize, and the other modes pass.
                    int localX = x - gridOffset.x;
                    int localY = y - gridOffset.y;

                    // check if any cell behind the current cell is still in bounds
                    // and check if any cell in front of it is also out of bounds (in the negative)
                    // and check if the current cell is behind cells that are appart of the size of the cell array
                    if ((scanMode != ScanMode.noNull || (localX * gridSize.y + localY < cells.Count && localX * gridSize.y + localY >= 0))
                        && (scanMode != ScanMode.outOfBounds || localX >= gridSize.x || localX < 0 || localY >= gridSize.y || localY < 0))
                    {
                        // Distance is measured in loop coordinates from the integer-truncated
                        // center, so a center of (3.7, 2.2) is treated as (3, 2).
                        float distance = Mathf.Sqrt(Mathf.Pow(x - (int)gridPosition.x, 2) + Mathf.Pow(y - (int)gridPosition.y, 2));

                        if (!(distance > outerRadius) && !(distance < innerRadius))
                        {
                            // A full buffer does not stop the scan: each further match logs an
                            // error and is skipped.
                            if (amount >= buffer.Length)
                            {
                                Debug.LogError("Cell Buffer is too small for size " + amount + ", skipping");
                            }
                            else
                            {
                                Vector2Int position = new Vector2Int(localX, localY);
                                // noNull and nullOnly are settled here by looking up the cell; a
                                // position off the grid has no cell, so it passes nullOnly and
                                // fails noNull.
                                if ((scanMode != ScanMode.noNull || GetCellByGridPosition(position) != null)
                                    && (scanMode != ScanMode.nullOnly || GetCellByGridPosition(position) == null))
                                {
                                    buffer[amount] = position;
                                    amount++;
                                }

                            }
                        }
                    }
                }
            }

            return amount;
        }

        /// <summary>
        /// Converts the world position with GlobalPositionToGrid and rounds the world radius up to
        /// whole cells before scanning, e.g. worldRadius 250 with cellSize 100 becomes 3.
        /// </summary>
        public int GetCellGridPositionsInWorldRadius(Vector2Int[] buffer, Vector3 worldPosition, float worldRadius, ScanMode scanMode = ScanMode.allPositions)
        {
            Vector2Int gridPosition = GlobalPositionToGrid(worldPosition);
            float radius = Mathf.Ceil(worldRadius / mapSettings.cellSize);

            return GetCellGridPositionsInRadius(buffer, gridPosition, radius, scanMode);
        }

        // GRID POSITION, NOT GLOBAL POSITION
        /// <returns>Number of collected cells</returns>
        public int GetCellGridPositionsInRadius(Vector2Int[] buffer, Vector2 gridPosition, float radius, ScanMode scanMode = ScanMode.allPositions)
        {
            // Same scan as GetCellGridPositionsInDonut without an inner bound: keeps every
            // filtered position whose distance from the truncated center is at most radius.
            int amount = 0;
            // check every cell in square around position
            int square = Mathf.CeilToInt(radius);
            for (int x = (int)gridPosition.x - square; x < (int)gridPosition.x + square; x++)
            {
                for (int y = (int)gridPosition.y - square; y < (int)gridPosition.y + square; y++)
                {
                    int localX = x - gridOffset.x;
                    int localY = y - gridOffset.y;

                    // check if any cell behind the current cell is still in bounds, 
                    // and check if any cell in front of it is also out of bounds (in the negative)
                    // and check if the current cell is behind cells that are appart of the size of the cell array
                    if ((scanMode != ScanMode.noNull || (localX * gridSize.y + localY < cells.Count && localX * gridSize.y + localY >= 0))
                        && (scanMode != ScanMode.outOfBounds || localX >= gridSize.x || localX < 0 || localY >= gridSize.y || localY < 0))
                    {
                        float distance = Mathf.Sqrt(Mathf.Pow(x - (int)gridPosition.x, 2) + Mathf.Pow(y - (int)gridPosition.y, 2));

                        // Written as !(distance > radius), so a distance equal to the radius is
                        // kept, e.g. radius 2 keeps an offset of (-2, 0).
                        if (!(distance > radius))
                        {

                            if (amount >= buffer.Length)
                            {
                                Debug.LogError("Cell Buffer is too small for size " + amount + ", skipping");
                            }
                            else
                            {
                                Vector2Int position = new Vector2Int(localX, localY);
                                if ((scanMode != ScanMode.noNull || GetCellByGridPosition(position) != null)
                                    && (scanMode != ScanMode.nullOnly || GetCellByGridPosition(position) == null))
                                {
                                    buffer[amount] = position;
                                    amount++;
                                }
                            }
                        }
                    }
                }
            }

            return amount;
        }

        // GRID POSITION, NOT GLOBAL POSITION
        /// <returns>Number of collected cells</returns>
        public int GetCellsInRadius(CellData[] buffer, Vector2Int position, float radius)
        {
            // Returns the cells themselves rather than positions: only in-range, non-null cells,
            // using the same square loop and distance rule as GetCellGridPositionsInRadius, with
            // the count capped at buffer.Length.
            int amount = 0;
            // check every cell in square around position
            int square = Mathf.CeilToInt(radius);
            for (int x = position.x - square; x < position.x + square; x++)
            {
                for (int y = position.y - square; y < position.y + square; y++)
                {
                    int localX = x - gridOffset.x;
                    // localY is checked on its own because the index check alone would let it
                    // wrap: with gridSize.y = 3, local (0, 3) has flat index 3, which is the cell
                    // at (1, 0).
                    int localY = y - gridOffset.y;

                    // check if any cell behind the current cell is still in bounds, 
                    // and check if any cell in front of it is also out of bounds (in the negative)
                    // and check if the current cell is behind cells that are appart of the size of the cell array
                    if (localY >= 0 && localY < gridSize.y && localX * gridSize.y + localY < cells.Count && localX * gridSize.y + localY >= 0)
                    {
                        float distance = Mathf.Sqrt(Mathf.Pow(x - position.x, 2) + Mathf.Pow(y - position.y, 2));

                        if (!(distance > radius))
                        {

                            if (amount >= buffer.Length)
                            {
                                Debug.LogError("Cell Buffer is too small for size " + amount + ", skipping");
                            }
                            else
                            {
                                // Empty slots hold null and are skipped without using buffer
                                // space.
                                if (cells[localX * gridSize.y + localY] != null)
                                {
                                    buffer[amount] = cells[localX * gridSize.y + localY];
                                    amount++;
                                }
                            }
                        }
                    }
                }
            }

            return amount;
        }

        /// <summary>
        /// Collects every grid slot in the axis-aligned box, walking x then y from the grid cell of
        /// its minimum corner; the count per axis is the box width over cellSize, rounded up.
        /// Example: cellSize 100, gridOffset (0, 0), center (100, 0, 100), extents (100, 0, 100)
        /// starts at (0, 0) with size (2, 2), giving four entries. The y extent plays no part.
        /// </summary>
        public List<CellData> GetCellsInWorldBounds(Vector3 center, Vector3 extents)
        {
            List<CellData> output = new List<CellData>();

            Vector2Int start = GlobalPositionToGrid(center - extents);
            Vector2Int size = new Vector2Int();
            size.x = Mathf.CeilToInt((extents.x * 2f) / mapSettings.cellSize);
            size.y = Mathf.CeilToInt((extents.z * 2f) / mapSettings.cellSize);

            for (int x = start.x; x < start.x + size.x; x++)
            {
                for (int y = start.y; y < start.y + size.y; y++)
                {
                    // Positions past the map edge add null entries.
                    output.Add(GetCellByGridPosition(new Vector2Int(x, y)));
                }
            }

            return output;
        }

        /// <summary>
        /// Builds a fresh column-major view where list[x][y] is cells[x * gridSize.y + y], matching
        /// GridPositionToIndex, and rebuilds it on every call. An empty cell list gives an empty
        /// outer list; otherwise the list must hold at least gridSize.x * gridSize.y entries.
        /// </summary>
        public List<List<CellData>> GetGridList()
        {
            List<List<CellData>> celllist = new List<List<CellData>>();

            if (celllist.Count == 0 && (cells.Count > 0))
            {
                int count = 0;
                for (int x = 0; x < gridSize.x; x++)
                {
                    celllist.Add(new List<CellData>());
                    for (int y = 0; y < gridSize.y; y++)
                    {
                        celllist[x].Add(cells[count]);
                        count++;
                    }
                }
            }


            return celllist;
        }

        /// <summary>
        /// Steps one cell: bottom is -y, left is -x, right is +x, and every other direction value
        /// is treated as +y.
        /// </summary>
        public Vector2Int GetGridPointInDirection(Vector2Int gridPosition, CellDirection direction)
        {
            Vector2Int output = gridPosition;

            if (direction == CellDirection.bottom)
            {
                output += new Vector2Int(0, -1);
            }
            else if (direction == CellDirection.left)
            {
                output += new Vector2Int(-1, 0);
            }
            else if (direction == CellDirection.right)
            {
                output += new Vector2Int(1, 0);
            }
            else
            {
                output += new Vector2Int(0, 1);
            }


            return output;
        }

        /// <summary>
        /// True when cell.GetNeighbor returns a cell for that direction; otherwise decided from the
        /// grid: false if the adjacent position is outside gridSize, and, unless
        /// emptyCountsAsNeighbor is set, false when that in-bounds slot holds no cell.
        /// </summary>
        public bool CellHasNeighbor(Vector2Int gridPosition, CellDirection direction, bool emptyCountsAsNeighbor)
        {
            CellData cell = GetCellByGridPosition(gridPosition);
            if (cell != null)
            {
                if (cell.GetNeighbor(direction) != null)
                    return true;
            }

            Vector2Int positionToCheck = GetGridPointInDirection(gridPosition, direction);
            if (!GridPositionInBounds(positionToCheck))
                return false;

            if (!emptyCountsAsNeighbor)
            {
                if (GetCellByGridPosition(positionToCheck) == null)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds neighbor links for every non-null cell from the grid list: each side gets the
        /// adjacent entry, or null at the grid edge or where that slot is empty. Each cell's
        /// gridPosition is also reset to its (x, y) slot, which GetGridPositionsFromCells and the
        /// fog of war read.
        /// </summary>
        public void UpdateNeighbors()
        {
            List<List<CellData>> gridList = GetGridList();
            for (int x = 0; x < gridSize.x; x++)
            {
                for (int y = 0; y < gridSize.y; y++)
                {
                    if (gridList[x][y] != null)
                    {
                        CellData right = null;
                        CellData top = null;
                        CellData left = null;
                        CellData bottom = null;

                        if (x > 0)
                        {
                            right = gridList[x - 1][y];
                        }

                        if (x < gridSize.x - 1)
                        {
                            left = gridList[x + 1][y];
                        }

                        if (y > 0)
                        {
                            bottom = gridList[x][y - 1];
                        }

                        if (y < gridSize.y - 1)
                        {
                            top = gridList[x][y + 1];
                        }

                        gridList[x][y].SetNeighbors(right, top, left, bottom);
                        gridList[x][y].gridPosition = new Vector2(x, y);

                    }

                }
            }
        }

        /// <summary>
        /// Returns the cell under the position if there is one (and it is loaded when
        /// requireLoaded), else searches outward from the position clamped into the grid. The
        /// search walks square rings of radius 1 to 10, each side holding 2 * d + 1 points so
        /// corners are visited twice, and returns the first qualifying cell in scan order, which is
        /// not always the nearest by distance, or null when none lies within ten rings.
        /// </summary>
        public CellData GetClosestCellByGlobalPosition(Vector3 globalPosition, bool requireLoaded = false)
        {
            CellData output = GetCellByGlobalPosition(globalPosition);
            if (output != null)
            {
                if (!requireLoaded || IsCellLoaded(output))
                    return output;
            }

            // Example: on a 5 x 5 grid, a point mapping to (8, 2) is clamped to (4, 2), and ring 1
            // then checks y = 1, x = 5, y = 3 and x = 3 around it.
            Vector2Int gridPoint = GlobalPositionToGrid(globalPosition);
            if (!GridPositionInBounds(gridPoint)) // ! if the map probably is smaller, select the closest cell
                gridPoint = FindClosestGridPointInBounds(gridPoint);
            // The clamped point's own cell is the closest one; the rings below start one cell out.
            output = GetCellByGridPosition(gridPoint);
            if (output != null && (!requireLoaded || IsCellLoaded(output)))
                return output;

            // Caps the search at ten rings; maxDist counts down while currentDistance counts up.
            int maxDist = 10;
            int currentDistance = 0;

            while (maxDist > 0)
            {
                currentDistance++;
                maxDist--;

                // top left to right
                Vector2Int current = new Vector2Int();
                // Ring sides in order: y = -d with x rising, x = +d with y rising, y = +d with x
                // falling, x = -d with y falling. Points off the grid give null from
                // GetCellByGridPosition and are passed over.
                for (int i = 0; i < currentDistance * 2 + 1; i++)
                {
                    current.y = -currentDistance;
                    current.x = -currentDistance + i;

                    CellData cell = GetCellByGridPosition(gridPoint + current);

                    if (cell != null)
                    {
                        if (!requireLoaded || IsCellLoaded(cell))
                            return cell;
                    }
                }

                // right top to botton
                for (int i = 0; i < currentDistance * 2 + 1; i++)
                {
                    current.y = -currentDistance + i;
                    current.x = currentDistance;

                    CellData cell = GetCellByGridPosition(gridPoint + current);

                    if (cell != null)
                    {
                        if (!requireLoaded || IsCellLoaded(cell))
                            return cell;
                    }
                }

                // bottom right to left
                for (int i = 0; i < currentDistance * 2 + 1; i++)
                {
                    current.y = currentDistance;
                    current.x = currentDistance - i;

                    CellData cell = GetCellByGridPosition(gridPoint + current);

                    if (cell != null)
                    {
                        if (!requireLoaded || IsCellLoaded(cell))
                            return cell;
                    }
                }

                // left bottom to top
                for (int i = 0; i < currentDistance * 2 + 1; i++)
                {
                    current.y = currentDistance - i;
                    current.x = -currentDistance;

                    CellData cell = GetCellByGridPosition(gridPoint + current);

                    if (cell != null)
                    {
                        if (!requireLoaded || IsCellLoaded(cell))
                            return cell;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A cell counts as loaded only in play mode and when WorldManager reports it loaded; in
        /// edit mode every cell fails, so requireLoaded searches return null.
        /// </summary>
        private bool IsCellLoaded(CellData cell)
        {
            if (cell == null)
                return false;

            return Application.isPlaying && WorldManager.instance.CellIsLoaded(cell);
        }

        /// <summary>
        /// Places the object in the closest loaded cell to its position: under the root object of
        /// that cell's SceneSaver when it has one, otherwise into the cell's scene. With no loaded
        /// cell within reach the object is left untouched.
        /// </summary>
        public void MoveGameObjectToCell(GameObject gameObject)
        {
            CellData targetCell = GetClosestCellByGlobalPosition(gameObject.transform.position, true);
            if (targetCell == null)
                return;

            SceneSaver cellSaver = WorldManager.instance.GetSceneSaver(targetCell.id);
            if (cellSaver.root != null)
            {
                gameObject.transform.parent = cellSaver.root.transform;
            }
            else
            {
                Scene cellScene = cellSaver.scene;
                // Any exception from the scene move is caught and discarded, so the method returns
                // normally.
                try
                {
                    SceneManager.MoveGameObjectToScene(gameObject, cellScene);
                }
                catch
                {

                }

            }
        }


        /// <summary>
        /// Same flooring and offset as GlobalPositionToGrid, followed by a bounds-checked lookup;
        /// null for positions off the grid.
        /// </summary>
        public CellData GetCellByGlobalPosition(Vector3 globalPosition)
        {
            Vector2Int gridPosition = new Vector2Int(Mathf.FloorToInt(globalPosition.x / mapSettings.cellSize),
                                                        Mathf.FloorToInt(globalPosition.z / mapSettings.cellSize)) - gridOffset;

            return GetCellByGridPosition(gridPosition);
        }

        /// <summary>
        /// Gives the same result as GlobalPositionToGrid.
        /// </summary>
        public Vector2Int GetGridPointFromGlobalPosition(Vector3 globalPosition)
        {
            return new Vector2Int(Mathf.FloorToInt(globalPosition.x / mapSettings.cellSize), Mathf.FloorToInt(globalPosition.z / mapSettings.cellSize)) - gridOffset;
        }

        /// <summary>
        /// Returns null when either coordinate is outside gridSize, when the flat index is past the
        /// end of the cell list, or when the slot itself holds null. Checking each axis first stops
        /// a y past the column end from wrapping into the next column.
        /// </summary>
        public CellData GetCellByGridPosition(Vector2Int gridPosition)
        {
            if (gridPosition.y >= this.gridSize.y || gridPosition.y < 0)
            {
                return null;
            }
            if (gridPosition.x >= this.gridSize.x || gridPosition.x < 0)
            {
                return null;
            }

            int index = (this.gridSize.y * gridPosition.x) + gridPosition.y;
            if (index >= this.cells.Count || index < 0)
            {
                return null;
            }

            return this.cells[index];
        }

        /// <summary>
        /// Clamps each axis separately into [0, size - 1]; (8, -3) on a 5 x 5 grid becomes (4, 0).
        /// On an axis of size zero the coordinate ends at 0, which is still out of bounds.
        /// </summary>
        public Vector2Int FindClosestGridPointInBounds(Vector2Int gridPosition)
        {
            if (gridPosition.x >= gridSize.x)
            {
                gridPosition.x = gridSize.x - 1;
            }
            if (gridPosition.x < 0)
            {
                gridPosition.x = 0;
            }

            if (gridPosition.y >= gridSize.y)
            {
                gridPosition.y = gridSize.y - 1;
            }
            if (gridPosition.y < 0)
            {
                gridPosition.y = 0;
            }

            return gridPosition;
        }

        /// <summary>
        /// True only when 0 &lt;= x &lt; gridSize.x and 0 &lt;= y &lt; gridSize.y; it does not
        /// check whether a cell exists there.
        /// </summary>
        public bool GridPositionInBounds(Vector2Int gridPosition)
        {
            if (gridPosition.x >= gridSize.x)
            {
                return false;
            }
            if (gridPosition.x < 0)
            {
                return false;
            }

            if (gridPosition.y >= gridSize.y)
            {
                return false;
            }
            if (gridPosition.y < 0)
            {
                return false;
            }

            return true;
        }

        #endregion position utilitites

        #region save
        /// <summary>
        /// Only the weather manager is asked to create state, and only when an instance exists.
        /// </summary>
        public void CreateMapState()
        {
            if (WeatherManager.instance != null)
            {
                WeatherManager.instance.CreateState();
            }
        }

        // ! runtime only
        public MapState SaveMapState()
        {
            // Updates and returns the cached savedData object itself: loaded cells are stored into
            // it (added, replaced or removed by SaveCellState's rule), weather state is stored
            // when a manager exists, and the map scene's objects are saved last. Entries for cells
            // that are not loaded keep what was cached earlier.
            savedData.id = id;
            SceneSaver mapSaver = WorldManager.instance.GetSceneSaver(id);

            // ! gather saveable object's data and store it in dynamic data
            foreach (CellData cell in WorldManager.instance.loadedCells)
            {
                SaveCellState(cell, SaveReason.SaveFile);
            }

            // ! weather state
            if (WeatherManager.instance != null)
            {
                savedData.weatherState = WeatherManager.instance.SaveState();
            }

            // ! save map data
            savedData.sceneState = mapSaver.SaveObjectData(SaveReason.SaveFile);

            return savedData;
        }

        /// <summary>
        /// Adopts the given MapState as the cache, then restores the map scene's objects when its
        /// saver exists, then each loaded cell from that cache, then weather. Cells loaded later
        /// read the same cache through LoadCellState.
        /// </summary>
        public void LoadMapState(MapState mapData)
        {
            savedData = mapData;

            SceneSaver mapSaver = WorldManager.instance.GetSceneSaver(id);

            // ! scene loader data
            if (mapSaver != null)
            {
                mapSaver.LoadObjectData(mapData.sceneState, SaveReason.SaveFile);
            }


            // load cell data
            foreach (CellData cell in WorldManager.instance.loadedCells)
            {
                LoadCellState(cell, SaveReason.SaveFile);
            }

            // ! weather state
            if (WeatherManager.instance != null)
            {
                WeatherManager.instance.LoadState(mapData.weatherState);
            }
        }

        public void SaveCellState(CellData cell, SaveReason reason)
        {
            // Cells whose state has no static or dynamic objects are not stored, and any entry
            // saved earlier for that cell is removed.
            SceneState cellState = cell.SaveState(reason);
            if (cellState != null)
            {
                // if cells has no state, skip it
                if (cellState.staticObjects.Count > 0 || cellState.dynamicObjects.Count > 0)
                    savedData.AddCell(cellState);
                else
                    savedData.RemoveCell(cellState.id);
            }
        }

        /// <summary>
        /// Applies the same store-or-remove rule as SaveCellState once the cell finishes saving,
        /// then calls onComplete with the state, including when it is null.
        /// </summary>
        public void SaveCellStateAsync(CellData cell, SaveReason reason, Action<SceneState> onComplete)
        {
            cell.SaveStateAsync(reason, (SceneState cellState) =>
            {
                if (cellState != null)
                {
                    // if cells has no state, skip it
                    if (cellState.staticObjects.Count > 0 || cellState.dynamicObjects.Count > 0)
                        savedData.AddCell(cellState);
                    else
                        savedData.RemoveCell(cellState.id);
                }

                onComplete(cellState);
            });
        }

        /// <summary>
        /// Leaves the cell untouched when the cache has no entry for its id.
        /// </summary>
        public void LoadCellState(CellData cell, SaveReason reason)
        {
            SceneState cellState = savedData.GetCellStateByID(cell.id);
            if (cellState != null)
            {
                cell.LoadState(cellState, reason);
            }
        }

        /// <summary>
        /// Passes the cached state to the cell even when it is null; the cell's async load is then
        /// responsible for calling onComplete.
        /// </summary>
        public void LoadCellStateAsync(CellData cell, SaveReason reason, Action onComplete)
        {
            SceneState cellState = savedData.GetCellStateByID(cell.id);

            cell.LoadStateAsync(cellState, reason, onComplete);
        }

        #endregion save


        #region utilities

        /// <summary>
        /// Builds an asset path under the world and map folders; with world id w, map id m and cell
        /// c it gives Assets/Resources/Worlds/w/Cells/m/Data/c.asset, or just the Data folder when
        /// full is false.
        /// </summary>
        public string GetCellDataPath(string cell, bool full = true)
        {
            string path = "Assets/Resources/Worlds/" + worldData.id + "/Cells/" + id + "/Data";
            if (full)
            {
                path += "/" + cell + ".asset";
            }

            return path;
        }

        /// <summary>
        /// Same layout under Scenes, with the file named cell_ followed by the cell and .unity.
        /// </summary>
        public string GetCellScenePath(string cell, bool full = true)
        {
            string path = "Assets/Resources/Worlds/" + worldData.id + "/Cells/" + id + "/Scenes";
            if (full)
            {
                path += "/cell_" + cell + ".unity";
            }

            return path;
        }

        /// <summary>
        /// Linear search over the cell list, skipping empty slots; returns the first id match or
        /// null.
        /// </summary>
        public CellData GetCellByID(string id)
        {
            foreach (CellData cell in cells)
            {
                if (cell == null)
                    continue;
                if (cell.id == id)
                    return cell;
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Serializable save data for one map: cells holds per-cell SceneState entries kept unique by
    /// id through AddCell, next to the map scene's state and the weather state.
    /// </summary>
    [System.Serializable]
    public class MapState
    {
        public string id;

        public List<SceneState> cells = new List<SceneState>();
        public SceneState sceneState;
        public WeatherState weatherState;

        /// <summary>
        /// Returns the first entry with the given id, or null.
        /// </summary>
        public SceneState GetCellStateByID(string cellId)
        {
            foreach (SceneState cell in cells)
            {
                if (cell.id == cellId)
                {
                    return cell;
                }
            }

            return null;
        }

        /// <summary>
        /// Position of the first entry with the given id, or -1 when absent; AddCell and RemoveCell
        /// build on it.
        /// </summary>
        public int GetCellStateIndexByID(string cellId)
        {
            int index = 0;
            foreach (SceneState cell in cells)
            {
                if (cell.id == cellId)
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Replaces an existing entry with the same id in place, keeping its position, otherwise
        /// appends; this keeps at most one entry per id.
        /// </summary>
        public void AddCell(SceneState cell)
        {
            int index = GetCellStateIndexByID(cell.id);
            if (index != -1)
            {
                cells[index] = cell;
                return;
            }
            cells.Add(cell);
        }

        /// <summary>
        /// Removes the entry with this id, if there is one.
        /// </summary>
        public void RemoveCell(string cellId)
        {
            int index = GetCellStateIndexByID(cellId);
            if (index != -1)
                cells.RemoveAt(index);
        }
    }

    /// <summary>
    /// Text label placed on the map; the default background colour is fully transparent.
    /// </summary>
    [System.Serializable]
    public class MapLabel
    {
        public string label;
        public Vector3Int labelPosition;
        public Color labelColor = Color.white;
        public Color backgroundColor = new Color(0, 0, 0, 0);
    }

    /// <summary>
    /// Lets an object in a scene hold a reference to its MapData asset.
    /// </summary>
    public class MapDataComponent : MonoBehaviour
    {
        public MapData mapData;
    }
}
