/*
 * Base class for objects owned by a quest, holding an ID, an editor name and comments, and gizmo
 * flags. Subclasses override the virtual hooks for initialization, per-update work, save and load,
 * gizmo drawing and map markers. The base versions do nothing, save null and create no markers.
 * Protected helpers attach or detach a quest dialog graph on a character's lazy graph runner and
 * build a marker that follows a character.
 */
using Garrato.RecordSystem;
using Garrato.UI;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;

namespace Garrato.Questing
{
    [Serializable]
    public class QuestObject
    {
        [SerializeField] public bool hideGizmos = false;
        [SerializeField] public bool hideGizmoLabels = false;
        [SerializeField] public int objectID;
        [SerializeField] public string objectName = "";
        [SerializeField] public string comments = "";

        public QuestObject(int id)
        {
            objectID = id;
        }
        protected void DrawTextEditorGizmo(Vector3 position, string text)
        {
            DevNote.DrawGizmo(position, text, Color.green, 40, 200, 15);
        }
        public virtual void DrawGizmos(bool editorScene, bool hideLabels)
        {
        }
        public virtual void Initialize(QuestInstance instance)
        {

        }
        public virtual void Uninitialize(QuestInstance instance)
        {

        }
        public virtual object SaveState()
        {
            return null;
        }
        public virtual void LoadState(object state)
        {

        }
        public virtual void Update()
        {
        }

        /// <summary>
        /// Skips a null character and a dialog container that has no graph.
        /// </summary>
        protected void AddDialogAssetToCharacter(CharacterBase character, QuestDialogGraph dialogGraph)
        {
            if (character == null)
                return;
            if (dialogGraph.flowGraph.graph == null)
                return;
            character.graphLazyRunner.AddGraphAsset(dialogGraph.flowGraph);
        }
        /// <summary>
        /// Checks only the container, not its graph, before removing it.
        /// </summary>
        protected void RemoveDialogFromCharacter(CharacterBase character, QuestDialogGraph dialogGraph)
        {
            if (character == null)
                return;
            if (dialogGraph.flowGraph == null)
                return;
            character.graphLazyRunner.RemoveGraphAsset(dialogGraph.flowGraph);
        }

        public virtual SceneMarkerData[] CreateMarkerInstances(SceneMarkerData marker, QuestData questData)
        {
            return new SceneMarkerData[0];
        }
        /// <summary>
        /// Returns null when the record is not a character record, has no stored character data, or
        /// is dead; otherwise the marker follows the character at head height.
        /// </summary>
        protected SceneMarkerData CreateMarkerInstanceForChar(RecordReference record, SceneMarkerData markerData, QuestData questData)
        {
            CharacterRecord charRecord = record?.GetRecord() as CharacterRecord;

            if (charRecord?.StoredCharacterData == null)
                return null;

            if (charRecord.IsDead)
                return null;

            var marker = markerData.CreateMarkerInstance(questData);

            // Eye height scaled by the avatar's Y scale, plus the marker's own offset; for example
            // eye height 1.6, Y scale 1.25 and offset 0.5 give 2.5.
            float markerHeight = charRecord.StoredCharacterData.Race.eyeHeight.Get() * charRecord.StoredCharacterData.Race.avatarScale.Get().y + marker.npcAboveHead;

            marker.SetTarget(charRecord, new Vector3(0, markerHeight, 0));



            return marker;
        }

        [Serializable]
        public class CharacterRecordContainer
        {
            [RecordReferenceInfo(typeof(NPCRecord))]
            public RecordReference record = new RecordReference();
        }
    }
}
