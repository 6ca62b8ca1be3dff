/*
 * Flow node that sends execution to True when the connected object input is null and to False
 * otherwise. The value is read when the In flow arrives, and exactly one output fires per call.
 */
using NodeCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using UnityEngine;
using Garrato.Questing;
using Garrato.Dialog;
using Garrato.RecordSystem;

namespace Garrato.Nodes
{
	[Category("Garrato")]
	[Name("Is Null Branch", 0)]
	[Color("bf7fff")]
	[ContextDefinedInputs(typeof(object), typeof(Flow))]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	public class IsNullBranchNode : RaltadexFlowNode
	{
		private ValueInput<object> objectValue;
		private FlowOutput trueOutput;
		private FlowOutput falseOutput;

		protected override void RegisterPorts()
		{
			objectValue = AddValueInput<object>("Object", "");

			AddFlowInput("In", Begin);
			trueOutput = AddFlowOutput("True");
			falseOutput = AddFlowOutput("False");
		}

		private void Begin(Flow flow)
		{
			// Plain comparison to null. Unlike the Is Null node, it does not also call
			// Equals(null).
			if(objectValue.value == null)
            {
				trueOutput.Call(flow);
				return;
            }
			falseOutput.Call(flow);
		}
	}
}
