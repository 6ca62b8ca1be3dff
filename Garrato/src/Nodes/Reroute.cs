/*
 * Generic pass-through node for tidying graph wiring. Its single unlabelled output returns
 * whatever its single input holds.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion;
using ParadoxNotion.Design;
using System;
using UnityEngine;
namespace Garrato.Nodes
{
    [Name("Reroute", order: 10)]
    [Category("Flow Controllers")]
    [Description("Use this for organization. It returns exactly what is provided in the input.")]
    [ExposeAsDefinition]
    public class Reroute<T> : FlowNode
    {
        protected override void RegisterPorts()
        {
            ValueInput<T> inPort = AddValueInput<T>("");
            // The input is only read when something pulls the output.
            AddValueOutput<T>("", delegate { return Invoke(inPort.value); });
        }

        public override string name
        {
            get { return null; }
        }

        public T Invoke(T value)
        {
            return value;
        }

        public override Type GetNodeWildDefinitionType()
        {
            // Uses ReflectionTools to take the constraint type of T's first generic parameter as
            // the node's wild definition type.
            return ReflectionTools.GetFirstGenericParameterConstraintType(typeof(T));
        }
    }
}
