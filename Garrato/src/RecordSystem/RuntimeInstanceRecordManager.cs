/*
 * Each call walks the loaded cells and finds instance records that sit in a cell's table but whose
 * position maps to another cell, or whose map ID differs from the cell's map. Each such record ID
 * is passed to the "instances" table's UpdateRecordTablePosition. The call returns early when no
 * map is loaded or that table is missing.
 */
using System.Collections.Generic;
using Sirenix.Serialization;
using UnityEngine;
using RG.ImGui;
using ImGuiNET;
using Unity.Mathematics;

namespace Garrato.RecordSystem
{
    public class RuntimeInstanceRecordManager
    {
        public static void Update()
        {
            if (WorldManager.instance.loadedMap == null)
                return;

            var recordTable = (InstanceCellRecordTableWrapper) WorldManager.instance.worldData.masterRecordTable
                .GetTable("instances");

            if (recordTable == null)
                return;

            //Determine which cells "contain" instances wrongly
            foreach (var cell in WorldManager.instance.loadedCells)
            {
                if (cell == null)
                    continue;

                // Both lists are rebuilt for each cell. The table updates run only after the scan
                // of that cell's sub-tables ends, so this method does not change them while
                // enumerating them.
                var recordIdsToBeRemoved = new List<RecordID>();
                var recordIdsToBeAutoSpawned = new List<RecordID>();
                var instanceRecords = cell.recordTable.RecordTable;
                
                //make sure all the root instances belong in this cell
                if (instanceRecords == null || instanceRecords.GetAllSubTables() == null)
                    continue;

                foreach (var subTable in instanceRecords.GetAllSubTables())
                {
                    foreach (var record in subTable.GetRecords())
                    {
                        //determine if the objects "belong" in the cell (determined by default from position)
                        var seemsOwnedByCell =
                            cell.map.GetClosestCellByGlobalPosition(record.Value.GetPosition(),
                                false);

                        // Either mismatch alone marks the record: a record in the right cell but
                        // with a different map ID still counts.
                        if (cell != seemsOwnedByCell || cell.map.id != record.Value.transform.mapID)
                        {
                            //mark the record for moving
                            recordIdsToBeRemoved.Add(record.Value.id);

                            if (record.Value.EnableAutoSpawning())
                                recordIdsToBeAutoSpawned.Add(record.Value.id);
                        }
                    }
                }

                foreach (var recordId in recordIdsToBeRemoved)
                {
                    recordTable.UpdateRecordTablePosition(recordId);
                }

                foreach (var recordId in recordIdsToBeAutoSpawned)
                {
                }
            }
        }
    }
}
