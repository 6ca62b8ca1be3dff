/*
 * Runs a visual-script flow graph as a status effect. CreateState clones the assigned graph,
 * starts it on the target, fires its start nodes with target and applier, and caches its update
 * nodes. Update fires those cached nodes on each call. Remove fires the end nodes and destroys the
 * clone, so CreateState must run before either.
 */
using Garrato.Nodes;
using FlowCanvas.Nodes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Garrato
{
    public class FlowGraphEffect : Effect
    {
        public FlowCanvas.FlowGraph flowGraph;
        /// <summary>
        /// A copy for this effect, so the shared graph asset itself is never started or destroyed.
        /// </summary>
        private FlowCanvas.FlowGraph flowGraphInstance;

        /// <summary>
        /// Collected once in CreateState so that Update does not search the graph on every call.
        /// </summary>
        List<OnStatusEffectUpdateNode> updateNodes;

        public override void CreateState()
        {
            flowGraphInstance = GameObject.Instantiate(flowGraph);
            // If the target is not a Component, the as cast gives null as the graph agent.
            flowGraphInstance.StartGraph(statusEffectInstance.target as Component, new BlackboardWrapper().blackboard);

            foreach (OnStatusEffectStartNode node in flowGraphInstance.GetAllNodesOfType<OnStatusEffectStartNode>())
            {
                node.Trigger(statusEffectInstance.target, statusEffectInstance.applier);
            }

            updateNodes = flowGraphInstance.GetAllNodesOfType<OnStatusEffectUpdateNode>().ToList();
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {
            for (int i = 0; i < updateNodes.Count; i++)
            {
                updateNodes[i].Trigger();
            }
        }

        public override void Remove()
        {
            foreach (OnStatusEffectEndNode node in flowGraphInstance.GetAllNodesOfType<OnStatusEffectEndNode>())
            {
                node.Trigger();
            }

            GameObject.Destroy(flowGraphInstance);
        }
    }
}
