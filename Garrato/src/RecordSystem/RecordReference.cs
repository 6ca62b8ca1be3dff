/*
 * A serializable handle that points at a record by its RecordID instead of holding the record
 * itself. In play mode the record is looked up on each call through the game's master record
 * table, using the ID's table, subtable and id parts. Calling a lookup in edit mode throws.
 * Equality and hashing go by the stored ID, so two references to the same record compare equal.
 */
using System;
using UnityEngine;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class RecordReference
    {
        public bool IsMissing
        {
            get
            {
                // An empty id counts as "no reference set", not as missing, so this is true only
                // when an ID is set but the lookup finds nothing.
                if (id.id == "")
                    return false;
                else
                    return GetRecord() == null;
            }
        }

        [SerializeField]
        private RecordID id;

        public RecordID RecordID
        {
            get { return id; }
        }

        public RecordReference()
        {
        }

        public RecordReference(RecordID id)
        {
            this.id = id;
        }

        public void DeleteReference()
        {
            this.id = new RecordID() { id = null };
        }

        public void SetReference(RecordID id)
        {
            this.id = id;
        }


        public T GetRecord<T> () where T : Record
        {
            // A direct cast, so a record of another type throws InvalidCastException instead of
            // returning null.
            return (T)GetRecord();
        }

        public Record GetRecord()
        {
            // The guard comes first, so IsMissing and the typed overloads throw in edit mode as
            // well.
            if (!Application.isPlaying)
            {
                throw new System.Exception("Do not use RecordReference.GetRecord() in edit mode: Use RecordReference.EditorGetRecord()");
            }

            if (id.IsNull())
            {
                return null;
            }

            return GarratoGame.instance.worldData.masterRecordTable.GetRecord(id.id, id.table, id.subtable);
        }

        public static T GetRecord<T>(RecordID recordID) where T : Record
        {
            if (!Application.isPlaying)
            {
                throw new System.Exception("Do not use RecordReference.GetRecord() in edit mode: Use RecordReference.EditorGetRecord()");
            }

            if (recordID.IsNull())
            {
                return default(T);
            }

            return (T)GarratoGame.instance.worldData.masterRecordTable.GetRecord(recordID.id, recordID.table, recordID.subtable);
        }

        /// <summary>
        /// Both null gives true; only the left null gives false; otherwise Equals decides, and a
        /// null right side falls to object.Equals, which gives false.
        /// </summary>
        public static bool operator ==(RecordReference a, RecordReference b)
        {
            if ((object)a == null && (object)b == null)
                return true;

            if ((object)a == null)
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(RecordReference a, RecordReference b)
        {
            if ((object)a == null && (object)b == null)
                return false;

            if ((object)a == null)
                return true;

            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            RecordReference objCasted = obj as RecordReference;
            // Anything that is not a RecordReference falls back to reference equality, so it never
            // matches by ID.
            if (objCasted == null)
                return base.Equals(obj);

            return objCasted.id.Equals(id);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}
