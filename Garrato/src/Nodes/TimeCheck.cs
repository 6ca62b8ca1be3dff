/*
 * Value node reporting whether the current time falls in a range, taken either from a
 * TimeRangeAsset or from two WorldTime values, with an optional inversion of the result.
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
    public class TimeCheck : RaltadexFlowNode
    {
        public bool useTimeRangeAsset;
        public TimeRangeAsset timeRangeAsset;
        public WorldTime worldTimeA = new WorldTime();
        public WorldTime worldTimeB = new WorldTime();
        public bool timeEndMode = true;

        public bool invert;

        protected override void RegisterPorts () 
        {
            AddValueOutput<bool>("Passes", ()=> { return PassesCheck(); });
        }
        private bool PassesCheck()
        {
            bool passes = false;

            if (useTimeRangeAsset)
            {
                // A missing asset counts as passing, before any inversion.
                passes = timeRangeAsset?.timeRange.Success() ?? true;
            }
            else 
            {
                float currentTime = TimeManager.Instance.GetTime();
                float checkA =  (float)worldTimeA;
                float checkB =  (float)worldTimeB;

                // The bounds are inclusive and ordered by value, so A and B can be given either
                // way round, and the range never wraps: if A casts to 20 and B to 8, a current
                // time of 10 passes and 22 does not.
                if (checkA < checkB)
                {
                    passes = currentTime >= checkA && currentTime <= checkB;
                }
                else 
                {
                    passes = currentTime >= checkB && currentTime <= checkA;
                }
            }

            // Applies to both modes.
            if (invert)
            {
                passes = !passes;
            }

            return passes;
        }
    }
}
