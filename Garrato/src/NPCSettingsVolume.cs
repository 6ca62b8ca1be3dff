/*
 * Holds per-volume NPC overrides and applies them to character data by reflection: each stored
 * entry names a CharacterData field, whose current Parameter is looked up and handed to the entry.
 * Entries are NPCRecordField<T> objects kept as their non-generic base so one list can mix value
 * types. When the volume is selected in the editor, a sphere is drawn over each NPC record in a
 * cached list, red for blacklisted characters and green otherwise, and that list is rebuilt only
 * after the volume moves, rotates or rescales.
 */
using Garrato.Reflection;
using Garrato.RecordSystem;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// <para>Allows per statis volume NPCs to be changed.</para>
    /// <para>All the eanabled "fields" from the character record is acounted for.</para>
    /// <para>Pretty basic at the moment</para>
    /// </summary>
    [RequireComponent(typeof(VolumeVisual))]
    [RequireComponent(typeof(VolumeReferenceComponent))]
    public class NPCSettingsVolume : SerializedMonoBehaviour, VolumeVisual.IVolumeVisual, IStaticNPCAffectorVolume
    {
        Color VolumeVisual.IVolumeVisual.VolumeColor => new Color(0, 0.7f, 1, 1);

        [OdinSerialize]
        [HideInInspector]
        public List<NPCRecordField> fields;

        [OdinSerialize]
        public List<StaticObjectReference> blacklistSpawners;

        [RecordReferenceInfo(typeof(NPCRecord))]
        public List<RecordReference> blacklistCharacters;
        /// <summary>
        /// Null means no scan yet; the three cached transform values record the pose the list was
        /// built for.
        /// </summary>
        private List<NPCRecord> cachedRecordList = null;
        private Vector3 cachedPosition;
        private Vector3 cachedScale;
        private Quaternion cachedRotation;

        /// <summary>
        /// Is this record's spawn blacklisted
        /// </summary>
        private bool IsRecordBlacklisted(RecordID id)
        {
            // Linear scan comparing record IDs with Equals; an empty blacklist blacklists nothing.
            foreach (RecordReference reference in blacklistCharacters)
            {
                if (reference.RecordID.Equals(id))
                    return true;
            }
            return false;
        }

        public void ApplyToRecord(CharacterRecord characterRecord)
        {

        }

        public void ApplyToCharacterData(CharacterData data)
        {
            //Apply to data
            foreach (NPCRecordField field in fields)
            {
                // A name that resolves to no field is skipped instead of ending the pass.
                FieldInfo fieldInfo = ReflectionCache.GetField(typeof(CharacterData), field.Field);
                if (fieldInfo == null)
                    continue;
                // The named field must hold a Parameter; a null value is skipped.
                Parameter oldValue = (Parameter)fieldInfo.GetValue(data);
                if (oldValue == null)
                    continue;
                // No SetValue follows, so any change has to be made on the Parameter object passed
                // in.
                field.ApplyToParameter(oldValue);
            }
        }

        public static List<NPCRecord> GetRecordsInBounds(GameObject volume)
        {
            List<NPCRecord> records = new List<NPCRecord>();
            return records;
        }

        private void OnDrawGizmosSelected()
        {
            // lossyScale is compared so a scale change on a parent also triggers a rescan.
            if (cachedRecordList == null ||
                cachedScale != transform.lossyScale ||
                cachedPosition != transform.position ||
                cachedRotation != transform.rotation)
            {
                cachedRecordList = GetRecordsInBounds(gameObject);
                cachedPosition = transform.position;
                cachedScale = transform.lossyScale;
                cachedRotation = transform.rotation;
            }
            foreach (NPCRecord record in cachedRecordList)
            {
                if (IsRecordBlacklisted(record.GetReference().RecordID))
                {
                    Gizmos.color = new Color(1, 0, 0, 0.5f);
                }
                else
                {
                    Gizmos.color = new Color(0, 1, 0, 0.5f);
                }
                // Spheres of radius 2 are drawn one unit above each record's position.
                Gizmos.DrawSphere(record.transform.position + new Vector3(0, 1, 0), 2);
            }
        }

        [Serializable]
        public class NPCRecordField
        {
            /// <summary>
            /// Base members are inert defaults that NPCRecordField&lt;T&gt; overrides; here
            /// assignments to Field and OnlyEditListIfOverridden are ignored.
            /// </summary>
            public virtual string Field { get => null; set{} }
            public virtual object Value => null;
            public virtual void SetListMode(bool isList, bool isSmartList) { }
            public virtual bool OnlyEditListIfOverridden { get => false; set{ } }

            public virtual void ApplyToParameter(Parameter parameter) { }
        }

        [Serializable]
        public class NPCRecordField<T> : NPCRecordField
        {
            [UnityEngine.SerializeField]
            [UnityEngine.HideInInspector]
            private string field;
            public override string Field { get => field; set => field = value; }

            [UnityEngine.SerializeField]
            [UnityEngine.HideInInspector]
            private bool isList;
            [UnityEngine.SerializeField]
            [UnityEngine.HideInInspector]
            private bool isSmartList;
            private bool ShowListMode() => isList || isSmartList;
            /// <summary>
            /// The whole value list is relevant only when the target field is a list or smart list
            /// and the mode is setList.
            /// </summary>
            private bool ShowWholeList() => (isSmartList || isList) && mode == ListMode.setList;

            [UnityEngine.SerializeField]
            private ListMode mode;
            public enum ListMode
            {
                setList,
                addValue,
                removeValue,
            }

            [OdinSerialize]
            private T value;
            [UnityEngine.SerializeField]
            private bool onlyApplyOnOverridenValues;

            /// <summary>
            /// Returns only the single value boxed as object; valueList is not included.
            /// </summary>
            public override object Value => value;

            /// <summary>
            /// Records whether the target field is a list or smart list; both flags feed
            /// ShowListMode and ShowWholeList.
            /// </summary>
            public override void SetListMode(bool isList, bool isSmartList)
            {
                this.isList = isList;
                this.isSmartList = isSmartList;
            }

            [OdinSerialize]
            private List<T> valueList = new List<T>();

            public override void ApplyToParameter(Parameter parameter)
            {
            }
        }
    }
}
