/*
 * Spreads instance records over per-cell record tables across every map in worldData, placing each
 * record in the cell nearest its position on its map. Lookups, removal, listing, validation and
 * reset all walk the maps and cells in order and skip null cells and cells without a table.
 * Single-result methods stop at the first match. A record is moved by UpdateRecordTablePosition,
 * which removes it and then adds it again. SaveState produces a dictionary keyed by map id, then
 * by cell id, holding one RecordTableState per cell, and LoadState reads back that same shape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.RecordSystem
{
    /// <summary>
    /// Instance records are spread across the cells of every map. Lookups scan all cells, so their
    /// cost grows with the number of cells.
    /// </summary>
    [Serializable]
    public class InstanceCellRecordTableWrapper : RecordTableWrapper
    {
        /// <summary>
        /// Supplies every map and cell searched here. Each method reads worldData.maps, so this
        /// field must be assigned before any call.
        /// </summary>
        [SerializeField]
        private WorldData worldData;

        /// <summary>
        /// Searches the serialized cell tables rather than the runtime copies, so it finds the
        /// authored original even after the record was moved or removed during play.
        /// </summary>
        public InstanceRecord GetStoredRecord(string id, string subtable)
        {
            foreach(MapData map in worldData.maps)
            {
                foreach(CellData cellData in map.cells)
                {
                    if (cellData == null || cellData.recordTable == null)
                    {
                        continue;
                    }

                    // The first match in map and cell order wins, so if the same id sits in
                    // several cells, the earliest of those cells is returned.
                    InstanceRecord instanceRecord = cellData.recordTable.GetStoredRecordTable().GetRecord(id, subtable);

                    if (instanceRecord != null)
                    {
                        return instanceRecord;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// The record is placed in the cell closest to its position on its own map, and its id is
        /// then set to the "instances" table.
        /// </summary>
        public override bool AddRecord(string id, Record value, string subtable)
        {
            InstanceRecord instanceRecord = value as InstanceRecord;

            if (instanceRecord == null)
            {
                return false;
            }

            // Confirm it has a transform associated. 
            if (instanceRecord.transform == null)
            {
                // This keeps the GetPosition and mapID reads below from failing on null. The
                // record is then placed using whatever map and position the new transform holds.
                instanceRecord.transform = new InstanceTransform();
            }

            Vector3 position = instanceRecord.GetPosition();

            // GetMapById returns null for an unknown mapID.
            MapData map = worldData.GetMapById(instanceRecord.transform.mapID);

            if (map == null)
            {
                return false;
            }

            // A null cell makes the add fail before any table is touched.
            CellData cellData = map.GetClosestCellByGlobalPosition(position, false);

            if (cellData == null)
            {
                return false;
            }

            // The cell table's AddRecord labels the record Added in play mode unless it is already
            // Moved, and it raises that table's OnSetDirty.
            bool success = cellData.recordTable.RecordTable.AddRecord(id, instanceRecord, subtable);

            if (success)
            {
                // The id is rewritten only after a successful add, so a failed add leaves the
                // record's id as it was.
                value.id = new RecordID(id, "instances", subtable);
            }

            return success;
        }

        public override void EditorUpdate(string tableID)
        {
        }


        /// <summary>
        /// Returns the cell asset whose runtime table holds the record, or null if no cell has it.
        /// SetDirty and ListenUndo use it to reach the owning asset.
        /// </summary>
        public CellRecordTableAsset GetRecordTableAsset(string id, string subtable)
        {
            foreach (MapData map in worldData.maps)
            {
                foreach (CellData cellData in map.cells)
                {
                    if (cellData == null || cellData.recordTable == null)
                    {
                        continue;
                    }

                    if (cellData.recordTable.RecordTable.GetRecord(id, subtable) != null)
                    {
                        return cellData.recordTable;
                    }
                }
            }

            return null;
        }

        public T GetRecord<T>(string id, string subtable) where T : Record
        {
            // A record that is not a T throws InvalidCastException, and a missing record gives
            // null.
            return (T)GetRecord(id, subtable);
        }

        public override Record GetRecord(string id, string subtable)
        {
            foreach (MapData map in worldData.maps)
            {
                foreach (CellData cellData in map.cells)
                {
                    if (cellData == null || cellData.recordTable == null)
                    {
                        continue;
                    }

                    InstanceRecord record = cellData.recordTable.RecordTable.GetRecord(id, subtable);

                    if (record != null)
                    {
                        return record;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each cell's GetRecords matches with IsAssignableFrom, so derived types pass the filter
        /// here, unlike in SORecordTableWrapper.GetRecordsSlow.
        /// </summary>
        public override List<Record> GetRecordsSlow(Type filter = null)
        {
            List <Record> records = new List<Record>();

            foreach (MapData map in worldData.maps)
            {
                foreach (CellData cellData in map.cells)
                {
                    if (cellData == null || cellData.recordTable == null)
                    {
                        continue;
                    }

                    records.AddRange(cellData.recordTable.RecordTable.GetRecords(filter));
                }
            }

            return records;
        }

        /// <summary>
        /// The search stops after the first cell that removes the record, so a duplicate id in a
        /// later cell is left in place.
        /// </summary>
        public override bool RemoveRecord(string id, string subtable)
        {
            foreach (MapData map in worldData.maps)
            {
                foreach (CellData cellData in map.cells)
                {
                    if (cellData == null || cellData.recordTable == null)
                    {
                        continue;
                    }

                    if (cellData.recordTable.RecordTable.RemoveRecord(id, subtable))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void UpdateRecordTablePosition(RecordID id)
        {
            UpdateRecordTablePosition(id.id, id.subtable);
        }

        /// <summary>
        /// Moves a record whose position changed to the correct cell by removing and re-adding it,
        /// then labels it Moved so the save records the move. In play mode the removal leaves a
        /// tombstone under the same id.
        /// </summary>
        public void UpdateRecordTablePosition(string id, string subtable)
        {
            // The record is fetched before removal because GetRecord cannot find it once it is
            // gone. If it is not found, RemoveRecord also fails and nothing changes.
            InstanceRecord record = (InstanceRecord)GetRecord(id, subtable);

            if (RemoveRecord(id, subtable))
            {
                if (AddRecord(id, record, subtable))
                {
                    // This must come after AddRecord, which in play mode would otherwise leave the
                    // label as Added. For example, an authored record labelled None that moves
                    // becomes Added inside AddRecord and Moved here, so RecordTable.LoadState
                    // rebuilds it from the stored original.
                    record.label = RecordLabel.Moved;
                }
            }
        }

        public override void Validate()
        {
            foreach (MapData map in worldData.maps)
            {
                foreach (CellData cellData in map.cells)
                {
                    if (cellData == null || cellData.recordTable == null)
                    {
                        continue;
                    }

                    cellData.recordTable.RecordTable.Validate();
                }
            }
        }

        public override void ListenUndo(string id, string subtable, string undoDescription)
        {
            // Undo is only relevant while editing, so in play mode the method returns at once.
            if (Application.isPlaying)
            {
                return;
            }

            CellRecordTableAsset asset = GetRecordTableAsset(id, subtable);
        }

        public override bool SetDirty(string id, string subtable)
        {
            // In play mode nothing is validated and the call reports false.
            if (Application.isPlaying)
            {
                return false;
            }
            

            CellRecordTableAsset recordTableAsset = GetRecordTableAsset(id, subtable);

            if (recordTableAsset != null)
            {
                // Only this one record is validated, not the owning cell's whole table.
                InstanceRecord instanceRecord = recordTableAsset.RecordTable.GetRecord(id, subtable);
                instanceRecord.Validate();

                return true;
            }


            return false;
        }

        /// <summary>
        /// Saved state is nested by map id, then cell id. Cells without a table are left out.
        /// </summary>
        public override object SaveState()
        {
            Dictionary<string, Dictionary<string, RecordTableState>> allMapDatas = new Dictionary<string, Dictionary<string, RecordTableState>>();

            foreach (MapData map in worldData.maps)
            {
                // Each map gets an entry even when all of its cells are skipped, so a map without
                // tables saves an empty inner dictionary.
                allMapDatas[map.id] = new Dictionary<string, RecordTableState>();

                foreach (CellData cellData in map.cells)
                {
                    if (cellData == null || cellData.recordTable == null)
                    {
                        continue;
                    }

                    // The value can be null when the cell table has no sub-tables, because
                    // RecordTable.SaveState returns null in that case and RecordTable.LoadState
                    // ignores a null state.
                    allMapDatas[map.id][cellData.id] = cellData.recordTable.RecordTable.SaveState();
                }
            }

            return allMapDatas;
        }

        /// <summary>
        /// Only cells with a saved entry are restored. Maps that no longer exist are skipped.
        /// </summary>
        public override void LoadState(object data)
        {
            // The cast throws InvalidCastException unless data has exactly the nested dictionary
            // shape that SaveState returns.
            Dictionary<string, Dictionary<string, RecordTableState>> allMapDatas = (Dictionary<string, Dictionary<string, RecordTableState>>)data;

            foreach(var mapData in allMapDatas)
            {
                // Unlike SORecordTableWrapper.LoadState, nothing is reset here, so saved state is
                // laid over whatever the cell tables currently hold.
                MapData map = worldData.GetMapById(mapData.Key);

                if (map == null)
                {
                    continue;
                }

                foreach(CellData cellData in map.cells)
                {
                    if (cellData == null || cellData.recordTable == null)
                    {
                        continue;
                    }

                    // has no saved data found that matches.
                    if (!allMapDatas[map.id].ContainsKey(cellData.id))
                    {
                        continue;
                    }

                    cellData.recordTable.RecordTable.LoadState(allMapDatas[map.id][cellData.id]);
                }
            }
        }

        public override void ResetTable()
        {
            foreach (MapData map in worldData.maps)
            {
                foreach (CellData cellData in map.cells)
                {
                    if (cellData == null || cellData.recordTable == null)
                    {
                        continue;
                    }

                    // Each cell asset resets its own table, and cells without one are left
                    // untouched.
                    cellData.recordTable.Reset();
                }
            }
        }
    }
}
