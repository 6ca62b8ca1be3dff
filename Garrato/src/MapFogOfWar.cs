/*
 * Records, for every map in the world, which fog-of-war sub-cells the camera has come near. Each
 * map gets a jagged bool array of gridSize.x * fowSubCellCount columns by gridSize.y *
 * fowSubCellCount rows, created by CreateState, which must run directly or through LoadState
 * before Update or SaveState. Update marks sub-cells around the camera in the current map, while
 * SaveState and LoadState turn the arrays into and back from one string per cell, keyed by
 * CellData.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Garrato
{
    public class MapFogOfWar
    {
        /// <summary>
        /// Indexed [map][subX][subY], where subX is the cell's x times fowSubCellCount plus the
        /// sub-cell x; true means entered.
        /// </summary>
        public Dictionary<MapData, bool[][]> enteredSubCells;
        /// <summary>
        /// Last sub-cell handled by Update; marking only happens when the camera's sub-cell differs
        /// from it.
        /// </summary>
        private Vector2Int currentSubCell;

        /// <summary>
        /// Replaces any existing state with all-false arrays for each map; Dictionary.Add throws if
        /// the same map appears twice in the world's list.
        /// </summary>
        public void CreateState()
        {
            enteredSubCells = new Dictionary<MapData, bool[][]>();
            foreach (MapData map in WorldManager.instance.worldData.maps)
            {
                enteredSubCells.Add(map, new bool[map.gridSize.x * map.mapSettings.fowSubCellCount][]);
                for (int i = 0; i < map.gridSize.x * map.mapSettings.fowSubCellCount; i++)
                {
                    enteredSubCells[map][i] = new bool[map.gridSize.y * map.mapSettings.fowSubCellCount];
                }
            }
        }

        /// <summary>
        /// Rebuilds from SaveState's output: a null value is skipped and stays unentered, an empty
        /// string marks the whole cell entered, and otherwise each character is read in x-major
        /// order with '0' meaning entered. Example with fowSubCellCount 2: "0110" marks (0, 0) and
        /// (1, 1). saveData must be a Dictionary&lt;CellData, string&gt; or the cast throws.
        /// </summary>
        public void LoadState(object saveData)
        {
            CreateState();

            if (saveData == null)
                return;

            foreach (KeyValuePair<CellData, string> pair in (Dictionary<CellData, string>)saveData)
            {
                if (pair.Value == null)
                    continue;

                CellData cellData = pair.Key;
                if (cellData == null)
                    continue;

                string subCellData = pair.Value;
                int subCellCount = cellData.map.mapSettings.fowSubCellCount;
                bool defaultToEntered = pair.Value.Length == 0;

                int index = 0;
                for (int x = 0; x < cellData.map.mapSettings.fowSubCellCount; x++)
                {
                    for (int y = 0; y < cellData.map.mapSettings.fowSubCellCount; y++)
                    {
                        bool wasEntered = !defaultToEntered && subCellData[index] == '0';

                        // Example: fowSubCellCount 4, cell gridPosition (2, 1), sub-cell (3, 0)
                        // writes element [11][4].
                        enteredSubCells[cellData.map][x + (int)cellData.gridPosition.x * subCellCount][y + (int)cellData.gridPosition.y * subCellCount] = defaultToEntered ? true : wasEntered;
                        index++;
                    }
                }
            }
        }
        // * a value of null means the cell is mostly unentered, and does not need any save data
        // * a value of "" means the cell is mostly entered, and does not need any save data
        // * the order in which these are returned do not matter
        public object SaveState()
        {
            int savedCells = 0;
            int totalSize = 0;

            // Cells with no entered sub-cells get no entry at all, fully entered cells get an
            // empty string, and mixed cells get one character per sub-cell, '0' for entered and
            // '1' for not, in the x-major order LoadState reads.
            Dictionary<CellData, string> subCellData = new Dictionary<CellData, string>();

            foreach (MapData map in WorldManager.instance.worldData.maps)
            {
                if (!enteredSubCells.ContainsKey(map))
                    continue;

                foreach (CellData cellData in map.cells)
                {
                    if (cellData == null)
                        continue;

                    int subCellCount = cellData.map.mapSettings.fowSubCellCount;

                    string subCellSaveData = "";

                    bool nonEntered = false;
                    bool entered = false;
                    int index = 0;
                    for (int x = 0; x < subCellCount; x++)
                    {
                        for (int y = 0; y < subCellCount; y++)
                        {
                            bool wasEntered = enteredSubCells[cellData.map][x + (int)cellData.gridPosition.x * subCellCount][y + (int)cellData.gridPosition.y * subCellCount];
                            subCellSaveData += wasEntered ? "0" : "1";
                            index++;

                            if (wasEntered)
                            {
                                entered = true;
                            }
                            else
                            {
                                nonEntered = true;
                            }
                        }
                    }

                    if (entered)
                    {
                        if (!nonEntered)
                        {
                            subCellData.Add(cellData, "");
                        }
                        else
                        {
                            subCellData.Add(cellData, subCellSaveData);
                            savedCells++;
                            totalSize += subCellSaveData.Length; 
                        }
                    }
                }
            }

            return subCellData;
        }

        /// <summary>
        /// Converts the camera position to a map-relative sub-cell index and, only when it changed,
        /// marks sub-cells whose offset lies strictly within fowSubCellRadius. Example: cellSize
        /// 100 and fowSubCellCount 4 give 25-unit sub-cells; with gridOffset x -1, camera x 130
        /// maps to floor(5.2) + 4 = 9.
        /// </summary>
        public void Update()
        {
            MapData currentMap = WorldManager.instance.currentMap;
            Vector3 cameraPosition = CameraManager.CurrentCamera.transform.position;

            Vector2Int subCellPosition = new Vector2Int(Mathf.FloorToInt(cameraPosition.x / (currentMap.mapSettings.cellSize / currentMap.mapSettings.fowSubCellCount)),
                                                        Mathf.FloorToInt(cameraPosition.z / (currentMap.mapSettings.cellSize / currentMap.mapSettings.fowSubCellCount)))
                                        - currentMap.gridOffset * currentMap.mapSettings.fowSubCellCount;

            int testRadius = Mathf.CeilToInt(currentMap.mapSettings.fowSubCellRadius);

            if (subCellPosition != currentSubCell)
            {
                // Offsets run from -testRadius to testRadius - 1 on each axis before the distance
                // check filters them.
                for (int x = 0; x < testRadius * 2; x++)
                {
                    for (int y = 0; y < testRadius * 2; y++)
                    {
                        int testX = x - testRadius;
                        int testY = y - testRadius;

                        int posX = subCellPosition.x + testX;
                        int posY = subCellPosition.y + testY;

                        if (Vector2.Distance(new Vector2(testX, testY), Vector2.zero) < currentMap.mapSettings.fowSubCellRadius)
                        {
                            // check if cell is in bounds
                            if (posX >= 0 && posX < enteredSubCells[currentMap].Length &&
                                posY >= 0 && posY < enteredSubCells[currentMap][0].Length)
                            {
                                enteredSubCells[currentMap][posX][posY] = true;
                            }
                        }
                    }
                }
                currentSubCell = subCellPosition;
            }
        }
    }
}
