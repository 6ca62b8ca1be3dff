/*
 * Value node that outputs true when its object input is null, evaluated afresh each time the
 * output is read.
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
	[Name("Is Null", 0)]
	[ContextDefinedInputs(typeof(object))]
	[ContextDefinedOutputs(typeof(bool))]
	[ExecutionPriority(1)]
	public class IsNullNode : RaltadexFlowNode
	{
		protected override void RegisterPorts()
		{
			ValueInput<object> value = AddValueInput<object>("Object", "");

			AddValueOutput("Value", "val", delegate
			{
				// The Equals(null) check also catches objects that compare equal to null, such as
				// destroyed Unity objects, whose Equals override treats them as null.
				return value.value == null || value.value.Equals(null);
				
			});
		}
	}
}
