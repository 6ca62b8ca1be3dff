/*
 * A random event whose condition and action live in a FlowCanvas graph. CanTrigger lazily
 * instantiates a private copy of the graph asset, starts it in manual update mode, and asks its
 * first CanTriggerRandomEventNode. Trigger then fires the first TriggerRandomEventNode of that
 * same copy, so CanTrigger must have run at least once before Trigger. Both node lookups are
 * cached after the first one succeeds.
 */
using Garrato.Nodes;
using FlowCanvas;
using NodeCanvas.Framework;
using UnityEngine;
using System.Linq;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Random Event")]
    public class GraphRandomEvent : RandomEvent
    {
        public FlowGraph flowGraph;
        TriggerRandomEventNode triggerNode;
        CanTriggerRandomEventNode canTriggerNode;
        private FlowGraph myFlowGraph;

        public override bool CanTrigger()
        {
            if (myFlowGraph == null)
            {
                // Each event instance runs its own copy, so graph state is not shared with the
                // asset.
                myFlowGraph = Instantiate(flowGraph);
                myFlowGraph.StartGraph(null, null, Graph.UpdateMode.Manual, null);
            }

            if (canTriggerNode == null)
            {
                canTriggerNode = myFlowGraph.GetAllNodesOfType<CanTriggerRandomEventNode>().FirstOrDefault();
            }

            if (canTriggerNode != null)
            {
                return canTriggerNode.CanTrigger();
            }
            else
            {
                Debug.LogError("GraphRandomEvent requires the 'CanTriggerRandomEventNode' Node");
            }

            return false;
        }

        public override void Trigger()
        {
            if (triggerNode == null)
            {
                // Uses the copy created in CanTrigger.
                triggerNode = myFlowGraph.GetAllNodesOfType<TriggerRandomEventNode>().FirstOrDefault();
            }

            if (triggerNode != null)
            {
                triggerNode.Trigger();
            }
            else
            {
                Debug.LogError("GraphRandomEvent requires the 'TriggerRandomEventNode' Node");
            }
        }
    }
}
