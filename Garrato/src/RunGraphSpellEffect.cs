/*
 * Runs this effect's own copy of a flow graph and signals its trigger nodes when the spell is
 * cast. Init copies the graph asset and may start it. ForceCast starts the copy if needed and
 * calls Trigger on each SpellEffectTriggerNode with the cast data. Destroy stops the copy and
 * deletes it.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class RunGraphSpellEffect : SpellEffect
    {
        public FlowGraph flowGraph;
        public bool startGraphOnInitialize;

        private FlowGraph instancedFlowGraph;

        public override void Init(SpellInstance instance)
        {
            base.Init(instance);

            // A copy is made so runtime state lives in this effect and the shared flowGraph asset
            // stays untouched.
            instancedFlowGraph = Object.Instantiate(flowGraph);
            if (startGraphOnInitialize)
            {
                instancedFlowGraph.StartGraph(Owner, Owner.blackboard.blackboard);
            }
        }

        public override void Destroy()
        {
            if (instancedFlowGraph.isRunning)
            {
                instancedFlowGraph.Stop();
            }

            Object.Destroy(instancedFlowGraph);
        }

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            // Starting here covers graphs not set to start on Init, so the trigger nodes always
            // run inside a running graph.
            if (!instancedFlowGraph.isRunning)
            {
                instancedFlowGraph.StartGraph(Owner, Owner.blackboard.blackboard);
            }

            var triggerNodes = instancedFlowGraph.GetAllNodesOfType<SpellEffectTriggerNode>();
            foreach (var triggerNode in triggerNodes)
            {
                triggerNode.Trigger(position, direction, this.spellInstance);
            }
        }
    }

    /// <summary>
    /// Can be placed in a custom Spell Logic Graph.
    /// When CALLED/activated, will fire the absolute Cast position and direction,
    /// and hand in hand with that the spell instance
    /// </summary>
    public class SpellEffectTriggerNode : FlowNode
    {
        /// <summary>
        /// Output port fired by Trigger, created in RegisterPorts.
        /// </summary>
        private FlowOutput outputFlow;

        //stored data, to output when called
        private Vector3 position;
        private Vector3 direction;
        private SpellInstance spellInstance;

        protected override void RegisterPorts()
        {
            outputFlow = AddFlowOutput("Output");
            // The value ports read the stored fields when queried, so they return whatever Trigger
            // stored last.
            AddValueOutput("Cast Position", () => position);
            AddValueOutput("Cast Direction", () => direction);
            AddValueOutput("Spell Instance", () => spellInstance);
        }

        public void Trigger(Vector3 position, Vector3 direction, SpellInstance spellInstance)
        {
            // The fields are set before the flow call, so downstream nodes read this cast's
            // values.
            this.position = position;
            this.direction = direction;
            this.spellInstance = spellInstance;
            outputFlow.Call(new Flow());
        }
    }
}
