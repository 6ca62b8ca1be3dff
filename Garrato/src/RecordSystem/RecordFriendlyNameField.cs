using System;

namespace Garrato.RecordSystem
{
    /// <summary>
    /// Defines where a record type should get a friendly name for a record of that type from in the editor
    /// </summary>
    [Serializable]
    public class RecordFriendlyNameField : Attribute
    {
        /// <summary>
        /// The exact type of the TARGET record (so the type of the target that the name will be attached to)
        /// </summary>
        public Type recordType;
        /// <summary>
        /// THE FIELD in the record exists within. Should be a reference to a record that IS NOT TARGETED.
        /// Will pull a friendly name from that field instead.
        /// This solves for circular dependency issues with records when names come from within other records.
        /// </summary>
        public string recordReferenceField;

        /// <summary>
        /// recordReferenceField is stored as a name and is not checked against any real member
        /// here.
        /// </summary>
        public RecordFriendlyNameField(Type recordType, string recordReferenceField)
        {
            this.recordType = recordType;
            this.recordReferenceField = recordReferenceField;
        }
    }
}
