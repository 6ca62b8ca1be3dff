/*
 * Flow node that ends a flow by passing its typed Value input to that flow's return callback.
 * CanTriggerRandomEventNode places one of these nodes to report its bool answer.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Nodes
{
    [ExposeAsDefinition]
    [DoNotList]
    [ContextDefinedInputs(typeof(object))]
    public class AttachedReturn<T> : FlowControlNode
    {
        [SerializeField]
        private FlowNode attachedInputNode;

        public override string name => "Return";

        private FlowInput input;

        public void Attach(FlowNode node, FlowOutput output)
        {
            attachedInputNode = node;
        }

        protected override void RegisterPorts()
        {
            var returnPort = AddValueInput<T>("Value");
           
            // The Value port is read when this input fires, not when the ports are registered, so
            // the latest connected value is the one returned.
            input = AddFlowInput(" ", (f) => {
                f.Return(returnPort.value, this);
            });
        }
    }
}
