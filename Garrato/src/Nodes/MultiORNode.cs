/*
 * Logic node whose output is true when any of its count boolean inputs is true. It reads the
 * inputs in order and stops at the first true.
 */
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Logic")]
    [Name("Multi OR", 0)]
    [ContextDefinedInputs(typeof(bool))]
    [ContextDefinedOutputs(typeof(bool))]
    [ExecutionPriority(1)]
    public class MultiORNode : RaltadexFlowNode
    {
        public int count = 2;
        ValueOutput<bool> output;
        ValueInput<bool>[] values;

        protected override void RegisterPorts()
        {
            output = AddValueOutput<bool>("Value", "value", () => GetValue());
            // The array is sized from count at registration, and GetValue loops over the same
            // count.
            values = new ValueInput<bool>[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = AddValueInput<bool>(i.ToString(), i.ToString());
            }
        }

        private bool GetValue()
        {
            for (int i = 0; i < count; i++)
            {
                if (values[i].value)
                {
                    return true;
                }
            }
            // The result is false when count is 0 or every input is false.
            return false;
        }
    }
}
