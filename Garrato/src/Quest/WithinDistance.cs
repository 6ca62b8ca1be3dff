using FlowCanvas;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Garrato.Nodes;
using NodeCanvas.Framework;

namespace Garrato.Quest
{
    /// <summary>
    /// Flow node comparing the distance between two vector inputs against a value.
    /// </summary>
    [ContextDefinedOutputs(typeof(bool))]
    [ExecutionPriority(1)]
    [Category("Garrato")]
    [Color("d69763")]
    public class WithinDistance : RaltadexFlowNode
    {
        /// <summary>
        /// The type of comparison to use when comparing the distance result.
        /// </summary>
        public CompareMethod operation = CompareMethod.LessOrEqualTo;

        /// <summary>
        /// The value to compare with.
        /// </summary>
        public BBParameter<float> compareValue;

        /// <summary>
        /// If true, this function returns true if one of the characters is not found.
        /// This has no effect if both values are found.
        /// </summary>
        public bool returnTrueIfMissing = false;

        // First Character
        private ValueInput<Vector3> valueA;

        // Second Character
        private ValueInput<Vector3> valueB;

        protected override void RegisterPorts()
        {
            valueA = AddValueInput<Vector3>("Value A", "");
            valueB = AddValueInput<Vector3>("Value B", "");
            AddValueOutput("Passes", "within", GetValue);
        }

        /// <summary>
        /// Unlike the quest-object variant there is no missing case here, so returnTrueIfMissing
        /// never changes the result.
        /// </summary>
        private bool GetValue()
        {
            // Get how many 100cm units away these things are
            float distValue = Vector3.Distance(valueA.value, valueB.value);

            // Tolerance of 0.01 applies to the comparison as in the other distance node.
            return OperationTools.Compare(distValue, compareValue.value, operation, 0.01f);
        }
    }
}
