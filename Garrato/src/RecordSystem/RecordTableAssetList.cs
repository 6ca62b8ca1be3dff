/*
 * A Unity asset that keeps several record tables of one record type, keyed by string id. In edit
 * mode a table is created for any id that is asked for. In play mode lookups go through a separate
 * runtime dictionary. Reset fills that dictionary with copies of every stored table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.Serialization;
using Sirenix.OdinInspector;


namespace Garrato.RecordSystem
{
    public class RecordTableAssetList<T> : SerializedScriptableObject where T : Record
    {
        /// <summary>
        /// Holds the T the list was made for as a runtime Type value.
        /// </summary>
        public Type recordType = typeof(T);

        [OdinSerialize]
        private Dictionary<string, RecordTable<T>> recordTables;

        private Dictionary<string, RecordTable<T>> recordTablesRuntime;

        public Dictionary<string, RecordTable<T>> GetRecordTables() { return recordTables; }

        public RecordTable<T> GetRecordTable(string id)
        {
            if (Application.isPlaying)
            {
                if (recordTablesRuntime == null)
                {
                    recordTablesRuntime = new Dictionary<string, RecordTable<T>>();
                }

                if (!recordTablesRuntime.ContainsKey(id))
                {
                    if (recordTables.ContainsKey(id))
                    {
                        // The runtime entry is the stored table object itself, not a copy, so
                        // changes made through it reach the stored data until Reset puts copies in
                        // place.
                        recordTablesRuntime[id] = recordTables[id];
                    }
                }

                // If the id is in neither dictionary, this indexer throws KeyNotFoundException.
                return recordTablesRuntime[id];
            }
            else
            {
                if (recordTables == null)
                {
                    recordTables = new Dictionary<string, RecordTable<T>>();
                }

                if (!recordTables.ContainsKey(id))
                {
                    recordTables[id] = new RecordTable<T>();
                }

                return recordTables[id];
            }
        }

        public void Reset()
        {
            if (!Application.isPlaying) return;

            if (recordTables == null)
            {
                recordTablesRuntime = null;
                return;
            }

            if (recordTablesRuntime == null)
            {
                recordTablesRuntime = new Dictionary<string, RecordTable<T>>();
            }

            // Existing runtime entries are overwritten with fresh copies. Entries with ids the
            // stored dictionary lacks are left in place.
            foreach(var recordTable in recordTables)
            {
                recordTablesRuntime[recordTable.Key] = recordTable.Value.Copy();
            }
        }

    }
}
