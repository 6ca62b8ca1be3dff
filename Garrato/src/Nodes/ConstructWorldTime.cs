/*
 * A flow node that builds a WorldTime from hour, minute and second inputs. It exposes the result
 * as a float through WorldTime's explicit conversion.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Construct World Time")]
    [FlowCanvas.FlowNode.ContextDefinedOutputs(typeof(float))]
    public class ConstructWorldTime : RaltadexFlowNode
    {
        ValueInput<int> seconds;
        ValueInput<int> minutes;
        ValueInput<int> hours;
        protected override void RegisterPorts()
        {
            hours = AddValueInput<int>("Hours");
            minutes = AddValueInput<int>("Minutes");
            seconds = AddValueInput<int>("Seconds");

            AddValueOutput<float>("Time", GetWorldTime);
        }
        /// <summary>
        /// Each read of Time re-reads all three inputs and builds a new WorldTime. The arguments go
        /// in hours, minutes, seconds order, the reverse of the field declarations.
        /// </summary>
        private float GetWorldTime()
        {
            return (float)new WorldTime(hours.value, minutes.value, seconds.value);
        }
    }
}
