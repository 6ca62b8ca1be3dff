/*
 * Carries the settings a record-reference field is drawn with: a type filter, a read-only flag,
 * records to leave out and whether to add a load button. The attribute form turns its own settings
 * into one of these through GetInfo.
 */
using System;

namespace Garrato.RecordSystem
{
    public class RecordReferenceInfo
    {
        public Type typeFilter;
        public bool isReadOnly;
        public Record[] ignoreRecords = new Record[] { };
        public bool addLoadButton = false;
    }

    public class RecordReferenceDrawerInfoAttribute : Attribute
    {
        public Type typeFilter;
        public bool isReadOnly;

        public bool addLoadButton = false;

        public RecordReferenceInfo GetInfo()
        {
            // The attribute has no ignore list of its own, so the info it builds always starts
            // with an empty one.
            return new RecordReferenceInfo { typeFilter = this.typeFilter, isReadOnly = this.isReadOnly, ignoreRecords = new Record[] { }, addLoadButton = this.addLoadButton };
        }
    }
}
