/*
 * A flow node that pairs a map with a local Vector3 to produce a single WorldPosition output.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Garrato")]
    [Name("Construct World Position")]
    [ExecutionPriority(1)]
    public class ConstructWorldPositionNode : RaltadexFlowNode
    {
        ValueInput<MapData> mapData; 
        ValueInput<Vector3> worldPosition;

        protected override void RegisterPorts()
        {
            AddValueOutput("World Position", GetWorldPosition);

            mapData = AddValueInput<MapData>("Map");
            worldPosition = AddValueInput<Vector3>("Position");
        }

        /// <summary>
        /// Both inputs are read every time the output is pulled, so the result follows whatever the
        /// connected ports hold at that moment.
        /// </summary>
        private WorldPosition GetWorldPosition()
        {
            return new WorldPosition(worldPosition.value, mapData.value);
        }
    }
}
