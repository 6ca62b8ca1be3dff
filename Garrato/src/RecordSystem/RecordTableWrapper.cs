/*
 * A base for record tables reached through one common type, with Record values instead of a
 * generic record type. Every member is virtual with a do-nothing default: adds, removes and dirty
 * marks return false, and lookups and saved state return null. The RecordID overloads forward to
 * the string forms using only the id and subtable parts, so a subclass that overrides the string
 * forms gets both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class RecordTableWrapper
    {
        public virtual void Validate()
        {

        }

        public virtual bool AddRecord(string id, Record value, string subtable)
        {
            return false;
        }

        public virtual bool AddRecord(RecordID id, Record value)
        {
            return AddRecord(id.id, value, id.subtable);
        }

        public virtual Record GetRecord(string id, string subtable)
        {
            return null;
        }

        public virtual Record GetRecord(RecordID id)
        {
            return GetRecord(id.id, id.subtable);
        }

        public virtual List<T> GetRecordsSlow<T>()
        {
            // Enumerable.Cast throws on a null source, so this only works once the Type form is
            // overridden to return a list. Items that are not a T throw InvalidCastException when
            // the list is built.
            return GetRecordsSlow(typeof(T)).Cast<T>().ToList();
        }

        public virtual List<Record> GetRecordsSlow(Type filter = null)
        {
            return null;
        }

        public virtual void ListenUndo(string id, string subtable, string undoDescription)
        {
        }

        public virtual bool SetDirty(string id, string subtable)
        {
            return false;
        }

        /// <summary>
        /// Removes record via rule of removing table.
        /// </summary>
        public virtual bool RemoveRecord(string id, string subtable)
        {
            return false;
        }

        public virtual bool RemoveRecord(RecordID id)
        {
            return RemoveRecord(id.id, id.subtable);
        }

        public virtual object SaveState()
        {
            return null;
        }

        public virtual void LoadState(object data)
        {
            
        }

        public virtual void EditorUpdate(string tableID)
        {

        }

        public virtual void RuntimeUpdate()
        {

        }

        public virtual void ResetTable()
        {

        }

        public virtual string GetRecordPath(string id, string subtable)
        {
            // Builds a path from the subtable and id. For example, id "sword" in subtable
            // "weapons" gives "/weapons/sword".
            return $"/{subtable}/{id}";
        }

    }
}
