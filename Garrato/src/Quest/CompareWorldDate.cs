/*
 * Flow node that reports whether the world's current date satisfies a comparison against a
 * configured date.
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
    public class CompareWorldDate : RaltadexFlowNode
    {
        public CompareMethod operation = CompareMethod.LessOrEqualTo;
        public WorldDate compareValue;

        protected override void RegisterPorts()
        {
            AddValueOutput("Passes", "passes", GetValue);
        }

        private bool GetValue()
        {
            // compareValue is the left operand, so the default LessOrEqualTo passes once the
            // current date has reached or gone past it.
            return OperationTools.Compare((float)compareValue, (float)TimeManager.Instance.currentDate, operation, 0.01f);
        }
    }
}
