/*
 * Value type naming a record by table, subtable and id, convertible to and from the
 * "table;subtable;id" string form. Equality compares all three strings ordinally. Null gives the
 * default value with all three parts null, and IsNull reports that case as well as any empty part.
 */
using System;

namespace Garrato.RecordSystem
{
    /// <summary>
    /// Identifies a record by table, subtable and id
    /// </summary>
    [Serializable]
    public struct RecordID
    {
        public string id;
        public string table;
        public string subtable;

        public RecordID(string id, string table, string subtable)
        {
            this.id = id;
            this.table = table;
            this.subtable = subtable;
        }

        /// <summary>
        /// Build from a "table;subtable;id" string
        /// </summary>
        public RecordID(string combined_id)
        {
            // Parts map as 0 table, 1 subtable, 2 id, matching ToString. Fewer than three parts
            // throws IndexOutOfRangeException, and extra parts are ignored.
            string[] parts = combined_id.Split(';');
            id = parts[2];
            table = parts[0];
            subtable = parts[1];
        }

        public static RecordID Null
        {
            get { return default(RecordID); }
        }

        public bool IsNull()
        {
            return id == "" || table == "" || subtable == ""
                || id == null || table == null || subtable == null;
        }

        public override string ToString()
        {
            return table + ";" + subtable + ";" + id;
        }

        /// <summary>
        /// Only counts the parts, so "a;b;c" passes and so does ";;" with empty parts, which IsNull
        /// would still flag.
        /// </summary>
        public static bool StringIsID(string combined_id)
        {
            if (combined_id.Split(';').Length != 3)
                return false;

            return true;
        }

        public static bool operator ==(RecordID a, RecordID b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(RecordID a, RecordID b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Casting throws InvalidCastException for any object that is not a RecordID.
            RecordID other = (RecordID)obj;
            if (id != other.id)
                return false;
            if (table != other.table)
                return false;
            if (subtable != other.subtable)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Calls GetHashCode on each string, so all three parts must be non-null before a
            // RecordID is hashed, as when used as a dictionary key.
            return ((id.GetHashCode() * 397) ^ subtable.GetHashCode()) * 397 ^ table.GetHashCode();
        }
    }
}
