/*
 * One named group of records of a single type, stored in a dictionary by id. It also lists
 * removals made during play as id and subtable pairs. Adding and removing act differently by mode:
 * in edit mode the record's editor hooks run; in play mode removals are labelled and listed for
 * saving. RecordTable creates these on demand and reads both collections when saving state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.RecordSystem
{
    public class SubRecordTable<T> where T : Record
    {
        public string id;
        public Dictionary<string, T> recordData;
        /// <summary>
        /// Each entry is a two-element array, id first and subtable second, matching what
        /// RecordTable.LoadState expects.
        /// </summary>
        public List<string[]> removedRecords;

        public SubRecordTable(string id)
        {
            this.id = id;
        }

        public Dictionary<string, T> GetRecords()
        {
            return recordData;
        }

        public List<string[]> GetRemovedRecords()
        {
            return removedRecords;
        }

        public bool AddRecord(string id, T value)
        {
            if (recordData == null)
            {
                recordData = new Dictionary<string, T>();
            }

            // An existing id is overwritten and reports success without calling EditorOnAdd, so
            // the hook runs only for new ids.
            if (recordData.ContainsKey(id))
            {
                recordData[id] = value;
                return true;
            }

            recordData.Add(id, value);

            if (!Application.isPlaying)
            {
                value.EditorOnAdd();
            }

            return true;
        }

        public T GetRecord(string id)
        {
            // The null id check matters because Dictionary.ContainsKey throws on a null key.
            if (recordData == null || id == null)
            {
                return null;
            }

            if (!recordData.ContainsKey(id))
            {
                return null;
            }
            
            return recordData[id];
        }

        public bool RemoveRecord(string id, string subtable)
        {
            if (recordData == null)
            {
                return false;
            }

            if (!recordData.ContainsKey(id))
            {
                return false;
            }

            if (Application.isPlaying)
            {
                // The label is set before the record leaves the dictionary, so anything else still
                // holding the record sees it as removed.
                recordData[id].label = RecordLabel.Removed;

                if (removedRecords == null)
                {
                    removedRecords = new List<string[]>();
                }
                string[] record = new string[] { id, subtable };

                if (!removedRecords.Contains(record))
                {
                    removedRecords.Add(record);
                }
            }
            else
            {
                // In edit mode the record's own removal hook runs instead, and nothing is listed
                // for saving.
                recordData[id].EditorOnRemove();
            }
            
            recordData.Remove(id);

            return true;
        }


        public SubRecordTable<T> Copy()
        {
            SubRecordTable<T> subTable = new SubRecordTable<T>(id);


            if (recordData != null)
            {
                subTable.recordData = new Dictionary<string, T>();

                foreach(KeyValuePair<string, T> kvp in recordData)
                {
                    // Each record is copied through Record.Copy, so the two subtables do not share
                    // record objects.
                    subTable.recordData.Add(kvp.Key, (T)kvp.Value.Copy());
                }
            }

            if (removedRecords != null)
            {
                // The list is new, but it holds the same id and subtable arrays as the original.
                subTable.removedRecords = new List<string[]>(removedRecords);
            }

            return subTable;
        }
    }
}
