/*
 * Lets a value fed into one flow node be read at other places in the graph without a wire. The set
 * node only owns an input port. Each get node keeps a reference to a set node and pulls that port
 * whenever its output is read. No value is cached, so each read evaluates the set node's input at
 * that moment.
 */
namespace FlowCanvas.Nodes {
    using System;
    using UnityEngine;
    using ParadoxNotion;
    using ParadoxNotion.Design;
    using ParadoxNotion.Serialization;
    using ParadoxNotion.Serialization.FullSerializer;
    using NodeCanvas.Framework;
    using NodeCanvas.Framework.Internal;
    using FlowCanvas;


    [DescriptionAttribute("Routes the Value to the target GOTO label.")]
    [ParadoxNotion.Design.Name("Set Reroute Value", 1)]
    [Category("Flow Controllers/RerouteValue")]
    [FlowCanvas.FlowNode.ContextDefinedOutputs(typeof(FlowCanvas.Wild))]
    public class SetRerouteValue<T> : FlowCanvas.FlowNode, IEditorMenuCallbackReceiver {

        private ValueInput<T> valueInput;

        [DelayedField, TooltipAttribute("The identifier name of the label")]
        public string identifier = "MY_LABEL";

        /// <summary>
        /// Shows the identifier uppercased in brackets, so "my_label" displays as "[ MY_LABEL ]".
        /// </summary>
        public override string name => string.Format("[ {0} ]", identifier.ToUpper());

        protected override void RegisterPorts() {
            valueInput = AddValueInput<T>("", "");
        }

        /// <summary>
        /// valueInput is assigned in RegisterPorts, so this relies on ports having been registered
        /// first.
        /// </summary>
        public T GetValue() {
            return valueInput.value;
        }
    }

    [DescriptionAttribute("A Flow Control Value definition. Can be called with the GOTO node.")]
    [ParadoxNotion.Design.Name("GET Reroute Value", 1)]
    [Category("Flow Controllers/RerouteValue")]
    [FlowCanvas.FlowNode.ContextDefinedOutputs(typeof(FlowCanvas.Wild))]
    public class GetRerouteValueNode<T> : FlowCanvas.FlowNode, IHaveNodeReference {

        [fsSerializeAs("_targetLabelUID")]
        public NodeReference<SetRerouteValue<T>> _targetLabel;

        public override string name => string.Format("GET {0}", target != null ? target.ToString() : "NONE");
        INodeReference IHaveNodeReference.targetReference => _targetLabel;
        /// <summary>
        /// Resolves the stored reference against the owning graph on every access, and yields null
        /// when no reference has been created.
        /// </summary>
        private SetRerouteValue<T> target { get { return _targetLabel?.Get(graph); } }

        protected override void RegisterPorts() {
            AddValueOutput<T>("", GetValue, "");
        }

        /// <summary>
        /// An unresolved target yields default(T), such as 0 for int or null for reference types.
        /// </summary>
        protected T GetValue() {
            if (target != null) {
                return target.GetValue();
            }
            return default(T);
        }

        /// <summary>
        /// Creates the reference on first use and updates that same object on later calls.
        /// </summary>
        public void SetTarget(SetRerouteValue<T> target) {
            if (_targetLabel == null) {
                _targetLabel = new NodeReference<SetRerouteValue<T>>(target);
                return;
            }
            _targetLabel.Set(target);
        }
    }
}
