using System;
using FlowCanvas;
using NodeCanvas.Framework;

namespace Garrato.Nodes
{
    /// <summary>
    /// A node with one flow input and one flow output: entering runs Execute, then the flow leaves
    /// through Out, unless Execute reported an Error. Subclasses add their own ports in
    /// RegisterAdditionalPorts.
    /// </summary>
    [Serializable]
    public abstract class SimpleRaltadexFlowNode : RaltadexFlowNode
    {
        [NonSerialized]
        FlowOutput output;

        protected sealed override void RegisterPorts()
        {
            StartPortRows();
            FlowInput input = AddFlowInput("In", Enter, "input");
            output = AddFlowOutput("Out", "output");
            AddPortRow(new PortRow(input, output, true, false, true));

            RegisterAdditionalPorts();
        }

        protected virtual void RegisterAdditionalPorts()
        {
        }

        protected abstract void Execute();

        void Enter(Flow f)
        {
            status = Status.Running;
            Execute();

            if (status == Status.Error)
                return;

            status = Status.Success;
            output.Call(f);
        }
    }
}
