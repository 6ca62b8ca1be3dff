/*
 * Adds a quest's dialog graph to a simple dialog interactable that is found in the scene by GUID.
 * Initialize prewarms the graph pool with one copy of the graph. Then, if the reference is valid,
 * it listens for GUID components being enabled, and when the matching one appears its interactable
 * receives the graph.
 */
using Garrato.Dialog;
using UnityEngine;
using System;
using Sirenix.Serialization;
using Drawing;
using Unity.Mathematics;

namespace Garrato.Questing
{
    [Serializable]
    public class SimpleDialogSceneQuestObject : QuestObject
    {
        [StaticObjectReferenceFilter(typeof(SimpleDialogInteractable))] public StaticObjectReference staticObjectRef = new StaticObjectReference();
        [NonSerialized, OdinSerialize] public QuestDialogGraph dialogGraph = new QuestDialogGraph();

        public SimpleDialogSceneQuestObject(int id) : base(id)
        {

        }
        public override void Initialize(QuestInstance instance)
        {
            // Prewarming runs even when the reference is invalid.
            if (dialogGraph?.flowGraph?.graph != null)
            {
                MonoBehaviourSingleton<GraphPool>.Instance.Prewarm(dialogGraph.flowGraph.graph, 1);
            }
            if (!staticObjectRef.IsValid())
                return;

            // Unsubscribing first stops repeated Initialize calls from stacking handlers.
            GuidComponentRegistrar.OnGUIDComponentEnable -= OnGUIDComponentEnable;
            GuidComponentRegistrar.OnGUIDComponentEnable += OnGUIDComponentEnable;
        }
        void OnGUIDComponentEnable(GuidComponent component)
        {
            // Matches on the GUID string; AddDialog then ignores objects that have no
            // SimpleDialogInteractable.
            if (component.GuidString == staticObjectRef.guid)
            {
                AddDialog(component.GetComponent<SimpleDialogInteractable>());
            }
        }
        void AddDialog(SimpleDialogInteractable interactable)
        {
            if (interactable == null)
                return;
            interactable.AddDialogGraph(dialogGraph.flowGraph);
        }

        public override void DrawGizmos(bool editorScene, bool hideLabels)
        {
            if (!staticObjectRef.IsValid())
                return;

            string label = objectName;
            if (staticObjectRef.IsDeleted())
                label += "(Missing)";
            else if (staticObjectRef.TryGetObject() == null)
                label += "(Unloaded)";

            // In play mode this draws only when the reference's last known map is loaded; the
            // label is shown unless hideLabels is set.
            if (!editorScene)
            {
                if (staticObjectRef.lastKnownMap != WorldManager.instance.loadedMap.id)
                    return;

                Draw.ingame.CircleXZ(staticObjectRef.lastKnownPosition, 0.1f, Color.green);
                if (!hideLabels)
                    Draw.ingame.Label2D(staticObjectRef.lastKnownPosition + new Vector3(0, 0.2f, 0), label, 15, Color.green);
            }
        }
    }
}
