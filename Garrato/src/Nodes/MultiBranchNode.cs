/*
 * Flow node that fires the first of count branches whose gate passes, or the Else output when none
 * pass. A branch passes when its boolean port is unconnected or reads true, and its entry in the
 * task list is null or its task checks true. The tasks are enabled with the graph's agent and
 * blackboard when the graph starts and disabled when it stops. RegisterPorts pads the list with
 * nulls so every branch index has an entry.
 */
using System;
using System.Collections.Generic;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("Multi Branch", 0)]
    [Color("bf7fff")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class MultiBranchNode : RaltadexFlowNode
    {
        public int count;
        /// <summary>
        /// A null entry means that branch has no task condition.
        /// </summary>
        public List<ConditionTask> conditionTasks;

        ValueInput<bool>[] conditions;
        FlowOutput[] outputs;
        FlowOutput elseOutput;

        public override void OnGraphStarted()
        {
            // Null entries are skipped, so branches without a task need no setup.
            for (int i = 0; i < conditionTasks.Count; i++)
            {
                ConditionTask item = conditionTasks[i];
                if (item != null) item.Enable(graphAgent, graphBlackboard);
            }
        }

        public override void OnGraphStoped()
        {
            for (int i = 0; i < conditionTasks.Count; i++)
            {
                ConditionTask item = conditionTasks[i];
                if (item != null) item.Disable();
            }
        }

        protected override void RegisterPorts()
        {
            StartPortRows();
            FlowInput input = AddFlowInput("In", Begin, "input");
            PortRow inputRow = new PortRow();
            inputRow.input = input;
            inputRow.HideAllLabels();
            inputRow.HideAllIcons();
            inputRow.goToTop = true;
            AddPortRow(inputRow);
            outputs = new FlowOutput[count];
            conditions = new ValueInput<bool>[count];
            if (conditionTasks == null)
            {
                conditionTasks = new List<ConditionTask>();
            }
            // Padding lets Begin index conditionTasks[i] for every branch. The loop runs while
            // Count is at most count, so the list ends with at least count + 1 entries.
            while (conditionTasks.Count <= count)
            {
                conditionTasks.Add(null);
            }
            for (int i = 0; i < count; i++)
            {
                // The first branch is labelled Then and the rest Else Then, matching the if and
                // else-if order in which Begin tests them.
                outputs[i] = AddFlowOutput(i == 0 ? "Then" : "Else Then", i.ToString());
                conditions[i] = AddValueInput<bool>("", i.ToString());
                // The default of true means an unconnected gate does not block its branch.
                conditions[i].SetDefaultAndSerializedValue(true);
                PortRow portRow = new PortRow
                {
                    input = conditions[i],
                    output = outputs[i],
                    content = () =>
                    {
                        return;
                    },
                    hideInputLabels = true
                };
                AddPortRow(portRow);
            }
            elseOutput = AddFlowOutput("Else");
            AddPortRow(null, elseOutput);
        }

        void Begin(Flow f)
        {
            for (int i = 0; i < count; i++)
            {
                // An unconnected port counts as passing without being read, and a null task also
                // passes. For example, if branch 0's port reads false and branch 1 is unconnected
                // with no task, branch 1 fires.
                if ((!conditions[i].isConnected || conditions[i].GetValue()) && 
                    (conditionTasks[i] == null || conditionTasks[i].Check(graph.agent, graph.blackboard)))
                {
                    outputs[i].Call(f);
                    // Returning here stops later branches and Else from also firing.
                    return;
                }
            }
            elseOutput.Call(f);
        }
    }
}
