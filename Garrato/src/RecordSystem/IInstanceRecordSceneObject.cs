/*
 * A scene object bound to a record, with its record type, sub-table, settable reference and saved
 * GUID. It also exposes its transform values and enable flag, plus editor hover hooks.
 */
using System;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.RecordSystem
{
    public interface IInstanceRecordSceneObject
    {
        public System.Type RecordType { get; }

        public string SubTable { get; }

        public RecordReference Reference { get; set; }
        
        public GameObject GameObject { get; }

        bool Enable { get; }

        Vector3 Position { get;   }

        Quaternion Rotation { get;}

        Vector3 Scale {  get; }

        string savedGuid { get; set; }

        void SetEditorHoverState(EditorHoverUtility.EditorHoverState state);
        void PrepareHover(bool initialize);
    }
}
