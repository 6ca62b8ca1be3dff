/*
 * A flow control node that holds one assignable ConditionTask. It sends incoming flow to True or
 * False depending on that task's check.
 */
using System.Collections.Generic;
using UnityEngine;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Name("Switch Condition Task List")]
    [Category("Flow Controllers")]
    [Description("Branch the Flow based on a condition list")]
    public class SwitchConditionTask : FlowControlNode, ITaskAssignable<ConditionTask>
    {

        [SerializeField]
        private ConditionTask condition;
        /// <summary>
        /// Assigning through the interface stores null for any task that is not a ConditionTask.
        /// </summary>
        Task ITaskAssignable.task
        {
            get { return condition; }
            set { condition = value as ConditionTask; }
        }

        private FlowOutput caseTrue;
        private FlowOutput caseFalse;

        protected override void RegisterPorts()
        {
            caseTrue = AddFlowOutput("True");
            caseFalse = AddFlowOutput("False");

            AddFlowInput("In", Begin);
        }

        private void Begin(Flow f)
        {
            // With no condition set, flow always goes to True.
            if (condition == null) { f.Call(caseTrue); return; }

            // The check runs against this graph's agent and blackboard.
            if (condition.Check(graphAgent, graphBlackboard))
            {
                f.Call(caseTrue);
                return;
            }

            f.Call(caseFalse);
        }
    }
}
