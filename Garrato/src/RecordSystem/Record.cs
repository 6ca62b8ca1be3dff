using Garrato.Quest;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

namespace Garrato.RecordSystem
{
    /// <summary>
    /// A saveable state data block
    /// </summary>
    [Serializable]
    public class RecordState
    {
        /// <summary>
        /// Type holds the assembly-qualified class name, so renaming or moving a record class
        /// breaks loading of old saves.
        /// </summary>
        public RecordID id;
        public string type;
        public RecordLabel label;
    }

    [Serializable]
    public class Record
    {
        public RecordID id;
        public RecordLabel label;

        /// <summary>
        /// The name that will be shown on UI
        /// </summary>
        public virtual string GetFriendlyName()
        {
            return id.id;
        }

        /// <summary>
        /// Create a reference object to this record
        /// </summary>
        public RecordReference GetReference()
        {
            return new RecordReference(this.id);
        }

        /// <summary>
        /// Check for any configuration issues and fill in default values
        /// This should be called in edit-mode
        /// </summary>
        public virtual bool Validate()
        {
            // The base class reports nothing to fix.
            return false;
        }

        public virtual RecordState SaveRecord()
        {
            RecordState state = new RecordState();
            return SaveRecord(state);
        }

        /// <summary>
        /// Save this record as a data payload
        /// </summary>
        public virtual RecordState SaveRecord(RecordState state)
        {
            state.id = this.id;
            state.label = this.label;
            // Get name of subclass, as it will be used to find the proper asset file
            state.type = this.GetType().AssemblyQualifiedName;
            return state;
        }

        /// <summary>
        /// Load the contents of 'state' into this record, override to ensure all settings are transferred correctly
        /// </summary>
        public virtual void LoadRecord(RecordState state)
        {
            this.id = state.id;
            this.label = state.label;
        }

        /// <summary>
        /// The record has just been added to the table
        /// This is called in the editor only
        /// </summary>
        public virtual void EditorOnCreate()
        {
            
        }

        /// <summary>
        /// The record has just been added to the table
        /// This is called in the editor only
        /// </summary>
        public virtual void EditorOnAdd()
        {

        }

        /// <summary>
        /// The record has been removed to the table
        /// This is called in the editor only
        /// </summary>
        public virtual void EditorOnRemove()
        {

        }

        /// <summary>
        /// Create a shallow copy of this record
        /// </summary>
        public virtual Record Copy()
        {
            // Needs a public parameterless constructor on every subclass. Only id and label are
            // copied, so subclasses must override to copy their own fields.
            Record record = (Record)Activator.CreateInstance(this.GetType());
            record.id = this.id;
            record.label = this.label;
            return record;
        }
    }
}
