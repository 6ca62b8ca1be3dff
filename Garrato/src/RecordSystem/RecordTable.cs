/*
 * Holds records of one type in named subtables, each record keyed by an id within its subtable,
 * and turns play-time changes into a saveable state. During play, added records are labelled Added
 * and removals are listed as id and subtable pairs. SaveState writes every labelled record plus
 * those removals. LoadState replays them onto a fresh table: removals first, then added, moved or
 * changed records. Every successful add or remove calls SetDirty, which in edit mode validates the
 * whole table and then raises OnSetDirty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.Serialization;


namespace Garrato.RecordSystem
{
    [Serializable]
    public class RecordTable <T> where T : Record
    {
        [OdinSerialize]
        private List<SubRecordTable<T>> subTables;

        public delegate void SetDirtyDelegate();

        public event SetDirtyDelegate OnSetDirty;

        /// <summary>
        /// A linear scan by subtable id. It expects subTables to be non-null, which the public
        /// callers here check first.
        /// </summary>
        public SubRecordTable<T> GetSubTable(string id)
        {
            foreach(SubRecordTable<T> subTable in subTables)
            {
                if (subTable.id == id)
                {
                    return subTable;
                }
            }

            return null;
        }

        public void Validate()
        {
            if (subTables == null) return;

            foreach(SubRecordTable<T> subTable in subTables)
            {
                foreach (KeyValuePair<string, T> kvp in subTable.GetRecords())
                {
                    kvp.Value.Validate();
                }
            }
        }

        public bool AddRecord(string id, T value, string subtable)
        {
            if (subTables == null)
            {
                subTables = new List<SubRecordTable<T>>();
            }

            // A subtable is created the first time an id is added to it, so callers never create
            // subtables themselves.
            if (GetSubTable(subtable) == null)
            {
                subTables.Add(new SubRecordTable<T>(subtable));
            }

            bool success = GetSubTable(subtable).AddRecord(id, value);

            if (success)
            {
                if (Application.isPlaying)
                {
                    // A record already marked Moved keeps that label, so LoadState can rebuild it
                    // from the stored copy rather than from its type name.
                    if (value.label != RecordLabel.Moved) value.label = RecordLabel.Added;
                }
                this.SetDirty();
            }

            return success;
        }

        public List<T> GetRecords(Type filter = null)
        {
            List<T> records = new List<T>();

            if (subTables == null)
            {
                return records;
            }

            foreach (SubRecordTable<T> subTable in subTables)
            {
                foreach(KeyValuePair<string, T> kvp in subTable.GetRecords())
                {
                    // IsAssignableFrom keeps the filter type and anything derived from it; a null
                    // filter keeps every record.
                    if (filter != null && !(filter.IsAssignableFrom(kvp.Value.GetType()))) continue;

                    records.Add(kvp.Value);
                }
            }

            return records;
        }

        /// <summary>
        /// Gets record by its unique path within this table.
        /// </summary>
        /// <param name="id">Its ID within the subtable</param>
        /// <param name="subtable">The path within the table</param>
        /// <returns>Null if record doesn't exist or subtable is missing.</returns>
        public T GetRecord(string id, string subtable)
        {
            if (subTables == null)
            {
                return null;
            }

            // Null because subtable does not exist.
            if (GetSubTable(subtable) == null)
            {
                return null;
            }

            return GetSubTable(subtable).GetRecord(id);
        }

        public bool RemoveRecord(string id, string subtable)
        {
            if (subTables == null)
            {
                return false;
            }

            if (GetSubTable(subtable) == null)
            {
                return false;
            }

            // The subtable keeps the id and subtable pair in its removed list during play, which
            // is what SaveState later writes out.
            bool success = GetSubTable(subtable).RemoveRecord(id, subtable);

            if (success)
            {
                this.SetDirty();
            }

            return success;
        }

        public List<SubRecordTable<T>> GetAllSubTables()
        {
            return subTables;
        }

        public RecordTableState SaveState()
        {
            // Returns null rather than an empty state when no subtable has ever been made;
            // LoadState ignores a null state.
            if (subTables == null)
            {
                return null;
            }

            RecordTableState recordTableState = new RecordTableState();


            recordTableState.records = new List<RecordState>();
            recordTableState.removedRecords = new List<string[]>();

            foreach(SubRecordTable<T> subTable in subTables)
            {
                // Save the records.
                foreach(KeyValuePair<string, T> kvp in subTable.GetRecords())
                {
                    Record record = kvp.Value;

                    // Unlabelled records are left out; they are rebuilt from the stored table
                    // data, not from the save.
                    if (record.label == RecordLabel.None)
                    {
                        continue;
                    }

                    RecordState state = record.SaveRecord();

                    recordTableState.records.Add(state);
                }

                if (subTable.removedRecords != null)
                {
                    recordTableState.removedRecords.AddRange(subTable.removedRecords);
                }
            }

            return recordTableState;
        }

        public void LoadState(RecordTableState tableState)
        {
            if (tableState == null) return;

            // Removals run before additions, so an id that was removed and then added again during
            // play ends up present.
            foreach(var removedRecord in tableState.removedRecords)
            {
                if (removedRecord == null) continue;

                // Each entry must be exactly an id and a subtable; any other length is skipped.
                if (removedRecord.Length != 2)
                {
                    // ID is "missing" somewhere along the chain.
                    continue;
                }

                RemoveRecord(removedRecord[0], removedRecord[1]);
            }

            foreach(var record in tableState.records)
            {
                if (record == null) continue;


                InstanceRecord storedRecord = null;

                // We have to check if the record .. is here technically supposed to be.
                if (record.label == RecordLabel.Added || record.label == RecordLabel.Moved)
                {
                    // For the "instances" table the label is corrected against the stored data. If
                    // a stored record exists, the entry is treated as Moved; if none exists, as
                    // Added.
                    if (record.id.table == "instances")
                    {
                        storedRecord = (WorldManager.instance.worldData.masterRecordTable.GetTable("instances") as InstanceCellRecordTableWrapper).GetStoredRecord(record.id.id, record.id.subtable);
                        
                        if (storedRecord != null && record.label == RecordLabel.Added)
                        {
                            Debug.LogError("Found record that was marked as added, but should be moved (ID = " + record.id.id + ")");
                            record.label = RecordLabel.Moved;
                        }
                        else if (storedRecord == null && record.label == RecordLabel.Moved)
                        {
                            record.label = RecordLabel.Added;
                        }
                    }
                }

                if (record.label == RecordLabel.Added)
                {
                    // The saved type name must resolve to a type; if it does not, that record is
                    // dropped silently.
                    Type type = Type.GetType(record.type);

                    if (type == null)
                    {
                        continue;
                    }

                    T newRecord = (T)Activator.CreateInstance(type);

                    if (newRecord != null)
                    {
                        newRecord.LoadRecord(record);
                        // In play mode AddRecord labels the record Added again, so it is carried
                        // into the next SaveState as well.
                        AddRecord(record.id.id, newRecord, record.id.subtable);
                    }
                }
                else if (record.label == RecordLabel.Moved)
                {
                    // A moved record starts as a copy of the stored record found above, with the
                    // saved state laid over it.
                    T movedRecord = (T)storedRecord.Copy();

                    if (movedRecord != null)
                    {
                        movedRecord.LoadRecord(record);
                        AddRecord(record.id.id, movedRecord, record.id.subtable);
                    }
                }
                else
                {
                    // Records of any other label already exist in the table, so their saved state
                    // is loaded into the existing object.
                    T gotRecord = GetRecord(record.id.id, record.id.subtable);

                    if (gotRecord != null)
                    {
                        gotRecord.LoadRecord(record);
                    }
                }
            }
        }

        public RecordTable<T> Copy()
        {
            // The copy is a new object, so OnSetDirty subscribers do not carry over.
            RecordTable<T> newRecordTable = new RecordTable<T>();
            
            if (subTables == null)
            {
                return newRecordTable;
            }

            newRecordTable.subTables = new List<SubRecordTable<T>>();


            foreach(SubRecordTable<T> subTable in subTables)
            {
                // Each subtable copies its records through Record.Copy, so the copy's records can
                // change without touching these ones.
                newRecordTable.subTables.Add(subTable.Copy());
            }
            
            return newRecordTable;
        }

        public void SetDirty()
        {
            // Validation runs only in edit mode, over every record in every subtable, so it runs
            // on each change there.
            if (!Application.isPlaying)
            {
                Validate();
            }
            
            if (OnSetDirty != null)
            {
                OnSetDirty();
            }
        }

    }

}
