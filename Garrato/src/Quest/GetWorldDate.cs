/*
 * Flow node that exposes the current world date, cast to float, and the TimeManager's time as
 * value outputs.
 */
using FlowCanvas;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Garrato.Nodes;

namespace Garrato.Quest
{
    [ContextDefinedOutputs(typeof(float))]
    [ExecutionPriority(1)]
    [Category("Garrato")]
    public class GetWorldDate : RaltadexFlowNode
    {
        protected override void RegisterPorts()
        {
            // Both outputs query TimeManager.Instance every time they are read.
            AddValueOutput("World Date", "worlddate", () => { return (float)TimeManager.Instance.currentDate; });
            AddValueOutput("World Time", "worldttime", () => { return TimeManager.Instance.GetTime(); });
        }
    }
}
