/*
 * A Unity asset that stores one record table and gives out a working table. In edit mode the
 * serialized table itself is returned and edited. In play mode a copy is made on first use and
 * then returned, so play-time changes never reach the stored asset data. Reset replaces that copy
 * with a fresh one. The non-generic base lets assets of any record type be validated through one
 * type.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace Garrato.RecordSystem
{
    public class RecordTableAsset : SerializedScriptableObject
    {
        public virtual void Validate()
        {

        }
    }

    public class RecordTableAsset<T> : RecordTableAsset where T : Record
    {
        [OdinSerialize]
        private RecordTable<T> recordTable;

        /// <summary>
        /// Not serialized; it only exists during play and is filled from the stored table.
        /// </summary>
        private RecordTable<T> recordTableRuntime;

        
        public RecordTable<T> RecordTable
        {
            get
            {
                if (Application.isPlaying)
                {
                    if (recordTableRuntime == null)
                    {
                        // Record was blank when called, so.
                        if (recordTable == null)
                        {
                            // With no stored table there is nothing to copy, so play mode gets
                            // null rather than an empty table.
                            return null;
                        }

                        recordTableRuntime = recordTable.Copy();
                    }

                    return recordTableRuntime;
                }
                else
                {
                    if (recordTable == null)
                    {
                        // Edit mode creates an empty table on demand, so editors always get
                        // something to add records to.
                        recordTable = new RecordTable<T>();
                    }

                    return recordTable;
                }
            }
        }

        public override void Validate()
        {
            recordTable.Validate();
        }

        public void Reset()
        {
            // Outside play mode there is no working copy to reset.
            if (!Application.isPlaying) return;

            if (recordTable == null)
            {
                recordTableRuntime = null;
                return;
            }

            recordTableRuntime = recordTable.Copy();
        }

        /// <summary>
        /// Returns the serialized table in either mode, unlike RecordTable, which returns the
        /// working copy during play.
        /// </summary>
        public RecordTable<T> GetStoredRecordTable()
        {
            return recordTable;
        }
    }
}
