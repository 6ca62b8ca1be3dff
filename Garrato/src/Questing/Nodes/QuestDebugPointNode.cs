/*
 * This is a named entry point that starts a fresh flow from its Start output when EnterPoint is
 * called from outside the graph; it has no flow input.
 */
using Garrato.Nodes;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Quest Debug Point")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class QuestDebugPointNode : RaltadexFlowNode
    {
        public string debugPointName = "New Debug Point";
        FlowOutput startPoint;

        /// <summary>
        /// EnterPoint starts a new Flow rather than continuing one, and it depends on RegisterPorts
        /// having run, since startPoint is assigned there.
        /// </summary>
        public void EnterPoint()
        {
            startPoint.Call(new Flow());
        }

        protected override void RegisterPorts()
        {
            startPoint = AddFlowOutput("Start");
        }
    }
}
