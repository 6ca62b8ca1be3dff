/*
 * A flow node whose Map output reads WorldManager's current map each time it is pulled, not once
 * at registration.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Garrato")]
    [Name("Get Current Map")]
    [ExecutionPriority(1)]
    public class CurrentMapNode : RaltadexFlowNode
    {
        protected override void RegisterPorts()
        {
            AddValueOutput("Map", () => WorldManager.instance.currentMap);
        }
    }
}
