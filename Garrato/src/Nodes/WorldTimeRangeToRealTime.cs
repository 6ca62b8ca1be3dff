/*
 * Flow node with one float input and one float output that turns a world-time range into a
 * real-time range. The output is recomputed from the input and the current TimeManager each time
 * it is read.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

using FlowCanvas;
using NodeCanvas.Framework;


namespace Garrato.Nodes
{ 
    [Category("Garrato")]
    [ExecutionPriority(1)]
    public class WorldTimeRangeToRealTime : RaltadexFlowNode
    {

        ValueInput<float> worldTimeRange;

        protected override void RegisterPorts () 
        {
            // Multiplies a world-time span by TimeManager.TimePerSecond.
            worldTimeRange =  AddValueInput<float>("World Time Range");


            AddValueOutput<float>("Real Time Range", ()=> 
            { 
                // TimePerSecond is cast to float, so the product stays a float.
                return  worldTimeRange.value * (float)TimeManager.Instance.TimePerSecond; 
            });
        }
    }
}
