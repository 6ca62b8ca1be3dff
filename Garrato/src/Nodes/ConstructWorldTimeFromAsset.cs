/*
 * A flow node that exposes the time stored in a TimeAsset as a float, through an explicit float
 * conversion.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Construct World Time From Asset")]
    [FlowCanvas.FlowNode.ContextDefinedOutputs(typeof(float))]
    public class ConstructWorldTimeFromAsset : RaltadexFlowNode
    {
        public TimeAsset asset;
        protected override void RegisterPorts()
        {
            AddValueOutput<float>("Time", GetWorldTime);
        }
        /// <summary>
        /// asset.time is read on every pull, and the asset must be assigned in the inspector.
        /// </summary>
        private float GetWorldTime()
        {
            return (float)asset.time;
        }
    }
}
