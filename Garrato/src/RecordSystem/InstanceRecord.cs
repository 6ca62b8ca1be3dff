/*
 * Base for records placed in the world: it keeps a transform and round-trips it through
 * InstanceState on save and load. Spawn and Despawn here only raise OnSpawn and OnDespawn;
 * subclasses do their own work and then call them.
 */
using System;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class InstanceRecord : Record
    {
        public InstanceTransform transform;

        public Action OnSpawn;
        public Action OnDespawn;

        public virtual void Spawn(SaveReason reason)
        {
            OnSpawn?.Invoke();
        }

        /// <summary>
        /// Number of frames to wait before spawning; zero unless overridden.
        /// </summary>
        public virtual int SpawnWaitFrames()
        {
            return 0;
        }

        public virtual void Despawn()
        {
            OnDespawn?.Invoke();
        }

        /// <summary>
        /// Creates the state and hands it to the overload, so subclass overloads fill in their own
        /// parts.
        /// </summary>
        public override RecordState SaveRecord()
        {
            var state = new InstanceState();
            return SaveRecord(state);
        }

        public override RecordState SaveRecord(RecordState state)
        {
            state = base.SaveRecord(state);
            InstanceState thisState = (InstanceState)state;
            // Assigns the same InstanceTransform object rather than a copy, so later edits to this
            // record's transform show up in the state.
            thisState.transform = this.transform;
            return state;
        }

        public override void LoadRecord(RecordState state)
        {
            base.LoadRecord(state);
            InstanceState thisState = (InstanceState)state;
            this.transform = thisState.transform;
        }
        /// <summary>
        /// Auto-spawning is on by default; subclasses may opt out.
        /// </summary>
        public virtual bool EnableAutoSpawning()
        {
            return true;
        }

        public virtual UnityEngine.Vector3 GetPosition()
        {
            return transform.position;
        }

        public override void EditorOnCreate()
        {
            transform = new InstanceTransform();
        }
        public virtual bool EnableReverseProxy() => false;
        public override Record Copy()
        {
            InstanceRecord newRecord = (InstanceRecord)Activator.CreateInstance(this.GetType());
            newRecord.id = this.id;
            newRecord.label = this.label;
            newRecord.transform = this.transform.Copy();

            return newRecord;
        }
    }
}
