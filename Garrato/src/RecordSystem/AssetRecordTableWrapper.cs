/*
 * Wraps one asset's table of SORecord entries behind the RecordTableWrapper interface and forwards
 * each call to that asset's RecordTable. When no asset is assigned, most calls return false, null
 * or an empty list. SaveState returns the RecordTableState that the inner table builds. LoadState
 * first resets the asset and then applies that state. The enableSaving flag gates both save and
 * load.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sirenix.Serialization;

namespace Garrato.RecordSystem
{
    /// <summary>
    /// removedRecords holds {id, subtable} pairs.
    /// </summary>
    public class RecordTableState
    {
        /// <summary>
        /// Holds the saved state of each record whose label is not None, as RecordTable.SaveState
        /// builds it.
        /// </summary>
        public List<RecordState> records;
        public List<string[]> removedRecords;
    }

    [System.Serializable]
    public class SORecordTableWrapper : RecordTableWrapper
    {
        [OdinSerialize]
        private RecordTableAsset<SORecord> table;

        /// <summary>
        /// When false, SaveState returns null and LoadState does nothing, so changes made during
        /// play are not carried into a save.
        /// </summary>
        public bool enableSaving;

        public override bool AddRecord(string id, Record value, string subtable)
        {
            if (table == null)
            {
                return false;
            }
            // The cast throws InvalidCastException if value is a Record other than SORecord.
            return table.RecordTable.AddRecord(id, (SORecord)value, subtable);
        }

        public override Record GetRecord(string id, string subtable)
        {
            if (table == null)
            {
                return null;
            }
            return table.RecordTable.GetRecord(id, subtable);
        }

        /// <summary>
        /// The filter must match the generic argument exactly; derived types are not accepted and
        /// give an empty list.
        /// </summary>
        public override List<Record> GetRecordsSlow(System.Type filter = null)
        {
            if (table == null)
            {
                return new List<Record>();
            }
            if (filter != null)
            {
                // A filter of typeof(Record), for example, fails this equality test and also gets
                // an empty list.
                if (typeof(SORecord) != filter)
                {
                    return new List<Record>();
                }
            }

            // The inner table is already typed to SORecord, so both casts only convert the element
            // type and never filter anything out.
            List<SORecord> soRecords = table.RecordTable.GetRecords().Cast<SORecord>().ToList();

            return soRecords.Cast<Record>().ToList();
        }

        public override bool RemoveRecord(string id, string subtable)
        {
            if (table == null)
            {
                return false;
            }
            return table.RecordTable.RemoveRecord(id, subtable);
        }

        public override bool SetDirty(string id, string subtable)
        {
            SORecord soRecord = (SORecord)GetRecord(id, subtable);

            return true;
        }

        public override object SaveState()
        {
            if (!enableSaving) return null;

            return table.RecordTable.SaveState();
        }

        /// <summary>
        /// Resets to the authored data before applying saved state, so earlier play changes do not
        /// build up.
        /// </summary>
        public override void LoadState(object data)
        {
            if (!enableSaving) return;

            table.Reset();
            table.RecordTable.LoadState((RecordTableState)data);
        }

        public override void ResetTable()
        {
            table.Reset();
        }

    }
}
