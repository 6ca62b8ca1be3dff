/*
 * Nodes that place and withdraw custom quest markers identified by the string markerID. Adding
 * resolves a quest object by objectID and builds marker instances from the marker data. It then
 * records the addition with the QuestManager and registers each instance under markerID. Removing
 * drops both the live markers and the recorded addition for that ID. Both nodes pass flow to "Out"
 * on every path, including when there is no game or game UI or when setup data is missing, so
 * downstream nodes run even when nothing changed.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using FlowCanvas;
using FlowCanvas.Nodes;
using UnityEngine;
using Garrato;
using Garrato.UI;
using ParadoxNotion;
using Garrato.Nodes;
using RaltadexFlowNode = Garrato.Nodes.RaltadexFlowNode;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Add Custom Quest Marker", 0)]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class AddQuestMarker : RaltadexFlowNode
    {
        public QuestGraphRef quest = new QuestGraphRef();
        public SceneMarkerData marker;
        /// <summary>
        /// Looked up on the referenced quest with GetQuestObject; an ID the quest lacks logs an
        /// error and no marker is added.
        /// </summary>
        public int objectID;
        /// <summary>
        /// The key shared with RemoveQuestMarker; every created instance is stamped with it so all
        /// of them can be removed together later.
        /// </summary>
        public string markerID;

        FlowOutput output;

        /// <summary>
        /// Editor-time check only; Begin rejects an empty ID again at runtime.
        /// </summary>
        public override void OnValidate(Graph flowGraph)
        {
            base.OnValidate(flowGraph);

            if (string.IsNullOrEmpty(markerID))
            {
                LogValidation($"markerID is empty");
            }
        }

        protected override void RegisterPorts()
        {
            var input = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
            StartPortRows();

            PortRow row = new PortRow(input, output, true, false, true);

            AddPortRow(row);
        }

        void Begin(Flow f)
        {
            // With no game instance or game UI, the node does nothing and just continues the flow.
            if (GarratoGame.instance == null || GarratoGame.instance.gameUI == null)
            {
                output.Call(f);
                return;
            }

            if (string.IsNullOrEmpty(markerID))
            {
                Debug.LogError("Cannot add custom marker without ID");
                output.Call(f);
                return;
            }

            var questObject = quest.GetQuest(this).GetQuestObject(objectID);
            if (questObject == null)
            {
                Debug.LogError($"Quest :: Quest Object {objectID} does not exist, cannot add marker");
                output.Call(f); 
                return;
            }

            // A null array means no markers were created; the flow continues and the addition is
            // not saved.
            var markerInstances = questObject.CreateMarkerInstances(marker, quest.GetQuest(this));
            if (markerInstances == null)
            {
                output.Call(f); return;
            }

            // The addition is recorded before instances are registered, and only once creation
            // returned an array; null entries in that array are skipped below.
            WorldSingleton<QuestManager>.Instance.SaveCustomAddedMarkers(markerID, quest.GetQuest(this), objectID, marker);
            for (int i = 0; i < markerInstances.Length; i++)
            {
                if (markerInstances[i] != null)
                {
                    // Stamping the ID before AddMarker is what lets RemoveMarkers(markerID) find
                    // these instances later.
                    markerInstances[i].id = markerID;
                    WorldSingleton<QuestManager>.Instance.AddMarker(markerInstances[i]);
                }
            }
            output.Call(f);
        }
    }

    [Category("Quest")]
    [Name("Remove Custom Quest Marker", 0)]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class RemoveQuestMarker : RaltadexFlowNode
    {
        public string markerID;

        FlowOutput output;

        public override void OnValidate(Graph flowGraph)
        {
            base.OnValidate(flowGraph);

            if (string.IsNullOrEmpty(markerID))
            {
                LogValidation($"markerID is empty");
            }
        }

        protected override void RegisterPorts()
        {
            var input = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
            StartPortRows();

            PortRow row = new PortRow(input, output, true, false, true);

            AddPortRow(row);
        }

        void Begin(Flow f)
        {
            if (GarratoGame.instance == null || GarratoGame.instance.gameUI == null)
            {
                output.Call(f);
                return;
            }

            if (string.IsNullOrEmpty(markerID))
            {
                Debug.LogError("Cannot remove custom marker without ID");
                output.Call(f);
                return;
            }

            // Live instances are removed first and then the saved record of the addition, so the
            // marker is dropped both now and from what was recorded.
            WorldSingleton<QuestManager>.Instance.RemoveMarkers(markerID);
            WorldSingleton<QuestManager>.Instance.RemoveCustomAddedMarkers(markerID);
            output.Call(f);
        }
    }
}
