/*
 * Random-event node that asks its graph whether the event may fire. It calls its unnamed output
 * with a flow that carries a bool return callback, and an AttachedReturn<bool> node reached along
 * that flow supplies the answer.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Random Event")]
    [Color("ff5c5c")]
    public class CanTriggerRandomEventNode : RaltadexFlowNode 
    {
        public override string name => "➥ Can Trigger Random Event";
        private FlowOutput output;

        protected override void RegisterPorts()
        {
            output = AddFlowOutput("");
        }

        public override void OnCreate(Graph assignedGraph)
        {
            // Created with the node and placed 250 units to its right, so the graph starts out
            // with a return node ready to wire up.
            var attachedReturn = assignedGraph.AddNode<AttachedReturn<bool>>();
            attachedReturn.position = position + new Vector2(250, 0);
        }

        public bool CanTrigger()
        {
            var canTrigger = false;

            var flowReturn = new FlowCanvas.FlowReturn((o) => canTrigger = (bool)o);

            Flow flow = new Flow();
            flow.SetReturnData(flowReturn, typeof(bool));
            output.Call(flow);

            // Stays false unless a return fires before output.Call comes back, because the
            // callback only writes the captured local.
            return canTrigger; 
        }
    }
}
