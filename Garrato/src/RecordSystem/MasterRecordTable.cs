/*
 * Holds every record table of a world in a dictionary keyed by table name. It routes lookups,
 * additions, removals, editor undo and dirty marks, and save/load to the matching
 * RecordTableWrapper, found by the table part of a RecordID. Adding and removing notify static
 * onRecordTableUpdate listeners; ResetTable notifies onRecordTableReset after resetting each
 * table. Saving gives one state object per table name, and loading hands each state back to the
 * table of the same name. The undo and dirty calls do nothing while the application is playing.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato.RecordSystem
{
    [Serializable]
    [CreateAssetMenu(menuName = "Garrato/Single/MasterRecordTable")]
    public class MasterRecordTable : SerializedScriptableObject
    {
        /// <summary>
        /// Keys are the table names that RecordID.table refers to.
        /// </summary>
        [OdinSerialize]
        public Dictionary<string, RecordTableWrapper> tables;

        /// <summary>
        /// Currently active record table
        /// </summary>
        public static MasterRecordTable Instance
        {
            // Resolves through the running game's world data, so this is only usable once
            // GarratoGame.instance exists.
            get { return GarratoGame.instance.worldData.masterRecordTable; }
        }

        public WorldData worldData;

        /// <summary>
        /// Forwards validation to every table and discards the tables' results.
        /// </summary>
        public void Validate()
        {
            foreach (KeyValuePair<string, RecordTableWrapper> pair in tables)
            {
                pair.Value.Validate();
            }
        }

        /// <summary>
        /// Passes each table its own key, so the table knows its name.
        /// </summary>
        public void EditorUpdate()
        {
            if (tables == null) return;
            foreach (KeyValuePair<string, RecordTableWrapper> pair in tables)
            {
                pair.Value.EditorUpdate(pair.Key);
            }
        }

        /// <summary>
        /// Static, so listeners hear about changes from whichever MasterRecordTable instance makes
        /// them.
        /// </summary>
        public static event Action onRecordTableUpdate;

        /// <summary>
        /// Lets code outside the class raise the event, since a C# event can only be invoked from
        /// its declaring type.
        /// </summary>
        public static void TriggerOnRecordTableUpdate()
        {
            if(onRecordTableUpdate != null)
            {
                onRecordTableUpdate.Invoke();
            }
        }
        
        public void RuntimeUpdate()
        {
   
        }

        public static event Action onRecordTableReset;
        public void ResetTable()
        {
            if (tables == null) return;
            foreach (KeyValuePair<string, RecordTableWrapper> pair in tables)
            {
                pair.Value.ResetTable();
            }

            onRecordTableReset?.Invoke();
        }

        /// <summary>
        /// Mark as being changed by the editor
        /// </summary>
        public void ListenUndo(RecordID record, string description)
        {
            ListenUndo(record.id, record.table, record.subtable, description);
        }

        /// <summary>
        /// Splits the RecordID into its parts, as ListenUndo does. Returns false when nothing was
        /// marked.
        /// </summary>
        public bool SetDirty(RecordID record)
        {
            return SetDirty(record.id, record.table, record.subtable);
        }

        /// <summary>
        /// Mark as being changed by the editor
        /// </summary>
        public void ListenUndo(string id, string table, string subtable, string undoDescription)
        {
            if (tables == null) return;

            // An unknown table is ignored without any message.
            if (!tables.ContainsKey(table))
            {
                return;
            }

            // If in play mode, do not undo anything
            if (Application.isPlaying)
                return;

            tables[table].ListenUndo(id, subtable, undoDescription);
        }

        /// <summary>
        /// True only when tables exists, the table is known and the application is not playing. The
        /// table's own SetDirty outcome is not reported.
        /// </summary>
        public bool SetDirty(string id, string table, string subtable)
        {
            if (tables == null) return false;

            if (!tables.ContainsKey(table))
            {
                return false;
            }

            // If in play mode, do not undo anything
            if (Application.isPlaying)
                return false;

            tables[table].SetDirty(id, subtable);
            
            return true;
        }

        /// <summary>
        /// Returns null for an unknown table; otherwise returns whatever that table gives for the
        /// id and subtable.
        /// </summary>
        public Record GetRecord(string id, string table, string subtable)
        {
            if (tables == null) return null;
            if (!tables.ContainsKey(table)) return null;
            return tables[table].GetRecord(id, subtable);
        }

        /// <summary>
        /// Gathers from every table into a new list, passing T as the filter, then casts each
        /// result to T.
        /// </summary>
        public virtual List<T> GetRecordsSlow<T>()
        {
            return GetRecordsSlow(typeof(T)).Cast<T>().ToList();
        }

        /// <summary>
        /// A null filter is passed through to each table. Results are concatenated in dictionary
        /// order.
        /// </summary>
        public List<Record> GetRecordsSlow(Type filter = null)
        {
            List<Record> all = new List<Record>();
            foreach (KeyValuePair<string, RecordTableWrapper> pair in tables)
            {
                all.AddRange(pair.Value.GetRecordsSlow(filter));
            }
            return all;
        }

        /// <summary>
        /// Overwrites the record's id with the given parts before adding, so the record's own id
        /// matches where it is stored. Listeners are notified whether or not the table accepts the
        /// record.
        /// </summary>
        public bool AddRecord(string id, Record record, string table, string subtable)
        {
            if (tables == null) return false;

            if (!tables.ContainsKey(table))
            {
                return false;
            }

            record.id = new RecordID(id, table, subtable);
            bool success = tables[table].AddRecord(id, record, subtable);

            if(onRecordTableUpdate != null)
            {
                onRecordTableUpdate.Invoke();
            }

            // Return success of add
            return success;
        }

        /// <summary>
        /// Finds the table through the record's own id, which AddRecord set to match its storage
        /// location. Listeners are notified whatever the result.
        /// </summary>
        public bool RemoveRecord(Record record)
        {
            if (tables == null) return false;
            if (record == null) return false;

            if (!tables.ContainsKey(record.id.table))
            {
                return false;
            }

            bool success = tables[record.id.table].RemoveRecord(record.id.id, record.id.subtable);

            if (onRecordTableUpdate != null)
            {
                onRecordTableUpdate.Invoke();
            }

            // Return success of remove
            return success;
        }

        /// <summary>
        /// Agnostic save method for records
        /// </summary>
        public Dictionary<string, object> SaveTableStates()
        {
            // Returns null when there are no tables. Each value is whatever that table's SaveState
            // returns, opaque at this level.
            if (tables == null) return null;

            Dictionary<string, object> tableState = new Dictionary<string, object>();
            foreach (KeyValuePair<string, RecordTableWrapper> pair in tables)
            {
                tableState.Add(pair.Key, pair.Value.SaveState());
            }
            return tableState;
        }

        /// <summary>
        /// Agnostic load method for records
        /// </summary>
        public void LoadTableStates(Dictionary<string, object> tableStates)
        {
            // Loop over each table state
            foreach (KeyValuePair<string, object> state in tableStates)
            {
                // Tell table to load state
                // If the table is valid
                if (GetTable(state.Key) != null)
                {
                    // Tables missing from tableStates are not touched and keep their current
                    // state.
                    GetTable(state.Key).LoadState(state.Value);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers change this table.
        /// </summary>
        public Dictionary<string, RecordTableWrapper> GetTables()
        {
            return this.tables;
        }

        public RecordTableWrapper GetTable(string table)
        {
            if (tables == null) return null;
            if (!tables.ContainsKey(table)) return null;
            return tables[table];
        }
    }
}
