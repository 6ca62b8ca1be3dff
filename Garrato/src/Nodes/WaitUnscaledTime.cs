/*
 * A flow node that holds the flow for a delay taken from the Time input, then fires Out from a
 * CoroutineManager callback.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Garrato.Utility;

namespace Garrato.Nodes
{
    [Category("Time")]
    [Name("Wait Unscaled")]
    public class WaitUnscaledTime : RaltadexFlowNode
    {
        private FlowOutput output;
        private ValueInput<float> time;

        protected override void RegisterPorts()
        {
            time = AddValueInput<float>("Time");
            AddFlowInput("In", In);
            output = AddFlowOutput("Out");

        }
        private void In(Flow f)
        {
            // In returns immediately, and the same flow object is passed to Out when the delay
            // ends.
            CoroutineManager.RunDelayingCoroutine(time.value, () => output.Call(f), true);
        }
    }
}
