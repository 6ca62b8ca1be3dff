// Stand-in for FlowCanvas: flow graphs, flow nodes with flow/value ports, Flow, BinderConnection, macros.
using System;
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace FlowCanvas
{
    /// Marks a port of any type.
    public class Wild { }

    public delegate void FlowReturn(object value);
    public delegate void FlowBreak(FlowNode context);

    /// One pass of execution through flow ports; carries ticks, parameters and return/break handlers.
    public struct Flow
    {
        public int ticks;
        private Dictionary<string, object> parameters;
        private FlowReturn returnCall;
        private Type returnType;
        private FlowBreak breakCall;

        public static Flow New { get { return new Flow(); } }

        public Type ReturnType { get { return returnType; } }

        public void Call(FlowOutput port) { port?.Call(this); }

        public T ReadParameter<T>(string name)
        {
            if (parameters != null && parameters.TryGetValue(name, out var v) && v is T t) { return t; }
            return default(T);
        }

        public void WriteParameter<T>(string name, T value)
        {
            if (parameters == null) { parameters = new Dictionary<string, object>(); }
            parameters[name] = value;
        }

        public bool HasParameter(string name) { return parameters != null && parameters.ContainsKey(name); }

        /// Sets what a Return in this flow calls (with values of expectedType).
        public void SetReturnData(FlowReturn call, Type expectedType)
        {
            returnCall = call;
            returnType = expectedType;
        }

        public void Return(object value, FlowNode context)
        {
            if (returnCall == null)
            {
                Debug.LogError("Called Return without anything to return to.");
                return;
            }
            if (value != null && returnType != null && !returnType.IsInstanceOfType(value))
            {
                Debug.LogError(string.Format("Return value type {0} does not match expected {1}.", value.GetType().Name, returnType.Name));
                return;
            }
            returnCall(value);
        }

        public void SetBreakData(FlowBreak call) { breakCall = call; }

        public void Break(FlowNode context)
        {
            if (breakCall == null) { return; }
            breakCall(context);
        }
    }

    /// Base of all ports; identified in its node by ID.
    public abstract class Port
    {
        public FlowNode parent { get; private set; }
        public string name { get; set; }
        public string ID { get; private set; }
        public string displayName { get { return name; } }
        public abstract Type type { get; }
        public bool isInput { get { return this is FlowInput || this is ValueInput; } }

        protected Port(FlowNode parent, string name, string ID)
        {
            this.parent = parent;
            this.name = name;
            this.ID = string.IsNullOrEmpty(ID) ? name : ID;
        }

        /// The connections attached to this port.
        public IEnumerable<BinderConnection> GetPortConnections()
        {
            if (parent == null) { return Enumerable.Empty<BinderConnection>(); }
            if (isInput) { return parent.inConnections.OfType<BinderConnection>().Where(c => c.targetPortID == ID && c.isActive); }
            return parent.outConnections.OfType<BinderConnection>().Where(c => c.sourcePortID == ID && c.isActive);
        }

        public int connections { get { return GetPortConnections().Count(); } }
        public bool isConnected { get { return GetPortConnections().Any(); } }

        public override string ToString() { return name; }
    }

    public class FlowInput : Port
    {
        public Action<Flow> pointer { get; set; }

        public FlowInput(FlowNode parent, string name, string ID, Action<Flow> pointer) : base(parent, name, ID) { this.pointer = pointer; }
        public override Type type { get { return typeof(Flow); } }

        public void Invoke(Flow f) { pointer?.Invoke(f); }
    }

    public class FlowOutput : Port
    {
        public FlowOutput(FlowNode parent, string name, string ID) : base(parent, name, ID) { }
        public override Type type { get { return typeof(Flow); } }

        /// Calls every flow input connected to this port, in connection order.
        public void Call(Flow f)
        {
            if (parent == null) { return; }
            foreach (var c in GetPortConnections().ToArray())
            {
                if (c.targetPort is FlowInput input)
                {
                    f.ticks++;
                    input.Invoke(f);
                }
            }
        }
    }

    public abstract class ValueInput : Port
    {
        protected ValueInput(FlowNode parent, string name, string ID) : base(parent, name, ID) { }

        /// The connected output's value, or the port's own (serialized) value when not connected.
        public object value { get { return GetObjectValue(); } }
        public abstract object serializedValue { get; set; }
        public bool isDefaultValue { get { return serializedValue == null || Equals(serializedValue, DefaultOf(type)); } }

        protected abstract object GetObjectValue();
        internal abstract void ApplyStoredValue(object stored);

        internal static object DefaultOf(Type t) { return t != null && t.IsValueType ? Activator.CreateInstance(t) : null; }

        public static ValueInput CreateInstance(Type t, FlowNode parent, string name, string ID)
        {
            return (ValueInput)Activator.CreateInstance(typeof(ValueInput<>).MakeGenericType(t), parent, name, ID);
        }

        /// The output port feeding this input (null when not connected).
        public ValueOutput GetSourceOutput()
        {
            var c = GetPortConnections().FirstOrDefault();
            return c?.sourcePort as ValueOutput;
        }
    }

    public class ValueInput<T> : ValueInput
    {
        private T _value;

        public ValueInput(FlowNode parent, string name, string ID) : base(parent, name, ID) { }

        /// Sets the value used when not connected, without storing it with the node (stored values still win).
        public void SetDefaultAndSerializedValue(T newValue) { _value = newValue; }

        internal override void ApplyStoredValue(object stored) { _value = stored == null ? default(T) : ConvertValue(stored); }

        public override Type type { get { return typeof(T); } }

        public new T value
        {
            get
            {
                var source = GetSourceOutput();
                if (source == null) { return _value; }
                if (source is ValueOutput<T> typed) { return typed.GetValue(); }
                return ConvertValue(source.GetObjectValue());
            }
        }

        public T GetValue() { return value; }

        public override object serializedValue
        {
            get { return _value; }
            set
            {
                _value = value == null ? default(T) : ConvertValue(value);
                parent?.SetInputPortValue(ID, _value);
            }
        }

        protected override object GetObjectValue() { return value; }

        private static T ConvertValue(object o)
        {
            if (o == null) { return default(T); }
            if (o is T t) { return t; }
            if (typeof(T) == typeof(string)) { return (T)(object)o.ToString(); }
            if (o is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) && !typeof(T).IsEnum) { return (T)Convert.ChangeType(o, typeof(T)); }
            if (typeof(T).IsEnum && o is int i) { return (T)Enum.ToObject(typeof(T), i); }
            if (o is Component comp)
            {
                if (typeof(T) == typeof(GameObject)) { return (T)(object)comp.gameObject; }
                if (typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T).IsInterface) { var c = comp.GetComponent(typeof(T)); if (c is T ct) { return ct; } }
            }
            if (o is GameObject go && (typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T).IsInterface)) { var c = go.GetComponent(typeof(T)); if (c is T ct) { return ct; } }
            return default(T);
        }
    }

    public abstract class ValueOutput : Port
    {
        protected ValueOutput(FlowNode parent, string name, string ID) : base(parent, name, ID) { }
        public abstract object GetObjectValue();

        public static ValueOutput CreateInstance(Type t, FlowNode parent, string name, string ID, Func<object> getter)
        {
            var port = (ValueOutput)Activator.CreateInstance(typeof(ValueOutput<>).MakeGenericType(t), parent, name, ID, null);
            port.SetBoxedGetter(getter);
            return port;
        }

        protected abstract void SetBoxedGetter(Func<object> getter);
    }

    public class ValueOutput<T> : ValueOutput
    {
        public Func<T> getter { get; set; }

        public ValueOutput(FlowNode parent, string name, string ID, Func<T> getter) : base(parent, name, ID) { this.getter = getter; }

        public override Type type { get { return typeof(T); } }
        public T GetValue() { return getter != null ? getter() : default(T); }
        public override object GetObjectValue() { return GetValue(); }

        protected override void SetBoxedGetter(Func<object> boxed)
        {
            getter = () => { var o = boxed?.Invoke(); return o is T t ? t : default(T); };
        }
    }

    /// A connection between an output port and an input port of two flow nodes, kept by port IDs.
    [Serializable]
    public class BinderConnection : Connection
    {
        [SerializeField] private string _sourcePortName;
        [SerializeField] private string _targetPortName;

        public string sourcePortID { get { return _sourcePortName; } }
        public string targetPortID { get { return _targetPortName; } }

        public Port sourcePort { get { return (sourceNode as FlowNode)?.GetOutputPort(_sourcePortName); } }
        public Port targetPort { get { return (targetNode as FlowNode)?.GetInputPort(_targetPortName); } }
        public Type bindingType { get { return sourcePort?.type; } }

        public static bool CanBeBound(Port source, Port target)
        {
            if (source == null || target == null || source.parent == null || target.parent == null) { return false; }
            if (source is FlowOutput) { return target is FlowInput; }
            if (!(source is ValueOutput) || !(target is ValueInput)) { return false; }
            if (target.type.IsAssignableFrom(source.type) || target.type == typeof(object) || source.type == typeof(object)) { return true; }
            if (target.type == typeof(string)) { return true; }
            if (typeof(IConvertible).IsAssignableFrom(source.type) && typeof(IConvertible).IsAssignableFrom(target.type)) { return true; }
            bool srcUnity = typeof(Component).IsAssignableFrom(source.type) || source.type == typeof(GameObject);
            bool dstUnity = typeof(Component).IsAssignableFrom(target.type) || target.type == typeof(GameObject) || target.type.IsInterface;
            return srcUnity && dstUnity;
        }

        /// Connects an output port to an input port (either order); a value input keeps only one source. Null when the ports don't fit.
        public static BinderConnection Create(Port source, Port target)
        {
            if (source != null && source.isInput && target != null && !target.isInput) { var tmp = source; source = target; target = tmp; }
            if (!CanBeBound(source, target))
            {
                Debug.LogError(string.Format("Can't connect port '{0}' to '{1}'.", source?.name, target?.name));
                return null;
            }
            if (target is ValueInput)
            {
                foreach (var old in target.GetPortConnections().ToArray()) { target.parent.graph?.RemoveConnection(old); old.Unlink(); }
            }
            var c = new BinderConnection();
            c._sourcePortName = source.ID;
            c._targetPortName = target.ID;
            c.Link(source.parent, target.parent);
            return c;
        }

        internal void Unlink()
        {
            sourceNode?.outConnections.Remove(this);
            targetNode?.inConnections.Remove(this);
        }
    }

    /// Base of flow graph nodes: registers flow and value ports in RegisterPorts.
    [Serializable]
    public abstract class FlowNode : Node
    {
        [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
        public class ContextDefinedInputsAttribute : Attribute
        {
            public readonly Type[] types;
            public ContextDefinedInputsAttribute(params Type[] types) { this.types = types; }
        }

        [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
        public class ContextDefinedOutputsAttribute : Attribute
        {
            public readonly Type[] types;
            public ContextDefinedOutputsAttribute(params Type[] types) { this.types = types; }
        }

        [SerializeField] private Dictionary<string, object> _inputPortValues = new Dictionary<string, object>();

        [NonSerialized] private Dictionary<string, Port> _inputPorts = new Dictionary<string, Port>(StringComparer.Ordinal);
        [NonSerialized] private Dictionary<string, Port> _outputPorts = new Dictionary<string, Port>(StringComparer.Ordinal);
        [NonSerialized] private bool _portsGathered;

        public FlowGraph flowGraph { get { return graph as FlowGraph; } }
        public override Type outConnectionType { get { return typeof(BinderConnection); } }
        public override bool allowAsPrime { get { return false; } }

        internal Dictionary<string, object> inputPortValues { get { return _inputPortValues ?? (_inputPortValues = new Dictionary<string, object>()); } }
        internal void SetInputPortValue(string id, object v) { inputPortValues[id] = v; }

        public Dictionary<string, Port> inputPorts { get { EnsurePorts(); return _inputPorts; } }
        public Dictionary<string, Port> outputPorts { get { EnsurePorts(); return _outputPorts; } }

        private void EnsurePorts() { if (!_portsGathered) { GatherPorts(); } }

        /// Clears and registers the ports again (connections are kept by port ID).
        public void GatherPorts()
        {
            _portsGathered = true;
            if (_inputPorts == null) { _inputPorts = new Dictionary<string, Port>(StringComparer.Ordinal); }
            if (_outputPorts == null) { _outputPorts = new Dictionary<string, Port>(StringComparer.Ordinal); }
            _inputPorts.Clear();
            _outputPorts.Clear();
            RegisterPorts();
            foreach (var port in _inputPorts.Values)
            {
                if (port is ValueInput vi && inputPortValues.TryGetValue(vi.ID, out var stored)) { vi.ApplyStoredValue(stored); }
            }
            OnPortsGathered();
        }

        protected abstract void RegisterPorts();
        protected virtual void OnPortsGathered() { }

        public override void OnGraphInitialize() { GatherPorts(); }

        public Port GetInputPort(string ID) { return ID != null && inputPorts.TryGetValue(ID, out var p) ? p : null; }
        public Port GetOutputPort(string ID) { return ID != null && outputPorts.TryGetValue(ID, out var p) ? p : null; }
        public ValueInput<T> GetInputPort<T>(string ID) { return GetInputPort(ID) as ValueInput<T>; }
        public ValueOutput<T> GetOutputPort<T>(string ID) { return GetOutputPort(ID) as ValueOutput<T>; }
        public FlowInput GetFlowInput(string ID) { return GetInputPort(ID) as FlowInput; }
        public FlowOutput GetFlowOutput(string ID) { return GetOutputPort(ID) as FlowOutput; }

        /// The first input/output port with this name.
        public Port GetInputPortByName(string portName) { return inputPorts.Values.FirstOrDefault(p => p.name == portName); }
        public Port GetOutputPortByName(string portName) { return outputPorts.Values.FirstOrDefault(p => p.name == portName); }

        /// Sets the own value of a value input (used when it is not connected).
        public void SetInputValue<T>(string ID, T value)
        {
            if (GetInputPort(ID) is ValueInput port) { port.serializedValue = value; }
            else { SetInputPortValue(ID, value); }
        }

        private T AddPort<T>(Dictionary<string, Port> ports, T port) where T : Port
        {
            EnsureDicts();
            ports[port.ID] = port;
            return port;
        }

        private void EnsureDicts()
        {
            _portsGathered = true;
            if (_inputPorts == null) { _inputPorts = new Dictionary<string, Port>(StringComparer.Ordinal); }
            if (_outputPorts == null) { _outputPorts = new Dictionary<string, Port>(StringComparer.Ordinal); }
        }

        public FlowInput AddFlowInput(string name, Action<Flow> pointer, string ID = "") { EnsureDicts(); return AddPort(_inputPorts, new FlowInput(this, name, ID, pointer)); }
        public FlowInput AddFlowInput(string name, string ID, Action<Flow> pointer) { EnsureDicts(); return AddPort(_inputPorts, new FlowInput(this, name, ID, pointer)); }
        public FlowOutput AddFlowOutput(string name, string ID = "") { EnsureDicts(); return AddPort(_outputPorts, new FlowOutput(this, name, ID)); }

        public ValueInput<T> AddValueInput<T>(string name, string ID = "") { EnsureDicts(); return AddPort(_inputPorts, new ValueInput<T>(this, name, ID)); }
        public ValueInput AddValueInput(string name, Type type, string ID = "") { EnsureDicts(); return AddPort(_inputPorts, ValueInput.CreateInstance(type, this, name, ID)); }
        public ValueInput AddValueInput(string name, string ID, Type type) { return AddValueInput(name, type, ID); }

        public ValueOutput<T> AddValueOutput<T>(string name, Func<T> getter, string ID = "") { EnsureDicts(); return AddPort(_outputPorts, new ValueOutput<T>(this, name, ID, getter)); }
        public ValueOutput<T> AddValueOutput<T>(string name, string ID, Func<T> getter) { return AddValueOutput(name, getter, ID); }
        public ValueOutput AddValueOutput(string name, Type type, Func<object> getter, string ID = "") { EnsureDicts(); return AddPort(_outputPorts, ValueOutput.CreateInstance(type, this, name, ID, getter)); }
        public ValueOutput AddValueOutput(string name, string ID, Type type, Func<object> getter) { return AddValueOutput(name, type, getter, ID); }

        /// Calls the flow output with f.
        public void Call(FlowOutput port, Flow f) { port?.Call(f); }

        /// The type the wild generic parameter of this node resolves to when created.
        public virtual Type GetNodeWildDefinitionType() { return null; }

        public override string ToString() { return name; }
    }

    /// Base of nodes that branch or otherwise control the flow.
    [Serializable]
    [Color("bf7fff")]
    public abstract class FlowControlNode : FlowNode { }

    /// Base of nodes that start flows on events (graph start, messages...).
    [Serializable]
    [Color("ff5c5c")]
    public abstract class EventNode : FlowNode { }

    /// A flow graph.
    public class FlowGraph : Graph
    {
        [NonSerialized] private List<Action> _updatables;

        public override Type baseNodeType { get { return typeof(FlowNode); } }
        public override bool requiresAgent { get { return false; } }

        protected override void OnGraphInitialize()
        {
            _updatables = null;
            foreach (var node in allNodes.ToArray()) { node.OnGraphInitialize(); }
        }

        /// Ticks nodes that have an Update method through an interface named IUpdatable.
        protected override void OnGraphUpdate()
        {
            if (_updatables == null) { _updatables = CollectNodeUpdates(); }
            foreach (var u in _updatables.ToArray()) { if (isRunning) { u(); } }
        }

        /// Connects two ports of nodes in this graph.
        public BinderConnection ConnectPorts(Port source, Port target) { return BinderConnection.Create(source, target); }

        /// Connects by port IDs.
        public BinderConnection ConnectPorts(FlowNode sourceNode, string sourcePortID, FlowNode targetNode, string targetPortID)
        {
            return BinderConnection.Create(sourceNode.GetOutputPort(sourcePortID), targetNode.GetInputPort(targetPortID));
        }
    }

    /// The flow graph asset run by a FlowScriptController.
    public class FlowScript : FlowGraph { }

    public class FlowScriptController : GraphOwner<FlowScript> { }
}

namespace FlowCanvas.Nodes
{
    /// Starts a flow when the graph starts.
    [Name("On Start", 1)]
    [Category("Events/Graph")]
    public class StartEvent : FlowCanvas.EventNode
    {
        private FlowCanvas.FlowOutput start;
        protected override void RegisterPorts() { start = AddFlowOutput("Once"); }
        public override void OnPostGraphStarted() { start.Call(new FlowCanvas.Flow()); }
    }
}

namespace FlowCanvas.Types
{
    /// A port type that passes any value unchanged.
    public class ObjectWrapper
    {
        public object value;
    }
}
