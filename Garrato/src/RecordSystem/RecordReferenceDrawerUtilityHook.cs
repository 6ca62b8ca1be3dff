/*
 * Lets code ask for a record-reference field to be drawn without depending on whatever draws it.
 * Each overload forwards its arguments to a static delegate. When no delegate has been assigned,
 * the call does nothing.
 */
using System;
using UnityEngine;

namespace Garrato.RecordSystem
{
    public class RecordReferenceDrawerUtilityHook
    {
        /// <summary>
        /// One hook takes a plain type filter and the other takes a full RecordReferenceInfo; the
        /// filter overload calls the first and the info overload the second.
        /// </summary>
        public static Action<GUIContent, RecordReference, Type, Action<RecordID>> EditorHookEvent;
        public static Action<GUIContent, RecordReference, RecordReferenceInfo, Action<RecordID>> EditorInfoHookEvent;

        public static void DrawRecordReferenceDrawer(GUIContent label, RecordReference recordReference, Type filter, Action<RecordID> onChange = null)
        {
            if (EditorHookEvent != null)
            {
                EditorHookEvent(label, recordReference, filter, onChange);
            }
        }

        public static void DrawRecordReferenceDrawer(GUIContent label, RecordReference recordReference, RecordReferenceInfo info, Action<RecordID> onChange = null)
        {
            if (EditorInfoHookEvent != null)
            {
                EditorInfoHookEvent(label, recordReference, info, onChange);
            }
        }
    }
}
