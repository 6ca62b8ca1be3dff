/*
 * Base for dialogue nodes gated by both a boolean input port and an optional NodeCanvas
 * `ConditionTask`. Subclasses must assign `conditionInput` in `RegisterPorts`, since
 * `PassesConditions` reads it without a null test. The task is enabled and disabled in step with
 * the graph's start and stop.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using SerializableCallback;
using Sirenix.OdinInspector;
using UnityEngine;

using Garrato.UI;
using Garrato.Nodes;

namespace Garrato.Dialog.Nodes
{
    public abstract class DialogConditionTaskFlowNode : DialogFlowNode, ITaskAssignable<ConditionTask>
    {
        [SerializeField]
        protected ConditionTask condition;
        Task ITaskAssignable.task { get => condition; set => condition = (ConditionTask)value; }
        public virtual bool PassesConditions()
        {
            if (DialogUI.debugDisableConditions)
            {
                return true;
            }

            // The port value is tested first, so a false input skips the task check. A missing
            // task counts as passing.
            return conditionInput.value && (condition == null || condition.Check(graphAgent, graphBlackboard));
        }

        protected ValueInput<bool> conditionInput;

        public override void OnGraphStarted()
        {
            if (condition != null)
            {
                condition.Enable(graphAgent, graphBlackboard);
            }
        }

        public override void OnGraphStoped()
        {
            if (condition != null)
            {
                condition.Disable();
            }
        }
    }
}
