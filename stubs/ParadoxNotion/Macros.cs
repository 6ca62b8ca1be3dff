// Stand-in for FlowCanvas macros (Macro graphs with entry/exit nodes, MacroNodeWrapper) plus the BehaviourTree, FSM and dialogue/task namespaces.
using System;
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace FlowCanvas.Macros
{
    /// A named, typed port of a macro (typeof(Flow) for flow ports).
    [Serializable]
    public class DynamicParameterDefinition
    {
        public string name;
        public string ID;
        public Type type;

        public DynamicParameterDefinition() { }
        public DynamicParameterDefinition(string name, Type type) { this.name = name; this.type = type; ID = Guid.NewGuid().ToString(); }
    }

    /// A reusable flow graph called from a MacroNodeWrapper; its entry node outputs the wrapper's inputs, its exit node's inputs become the wrapper's outputs.
    public class Macro : FlowGraph
    {
        public List<DynamicParameterDefinition> inputDefinitions = new List<DynamicParameterDefinition>();
        public List<DynamicParameterDefinition> outputDefinitions = new List<DynamicParameterDefinition>();

        [NonSerialized] internal Func<string, object> entryValueGetter;
        [NonSerialized] internal Action<string, Flow> exitFlowHandler;

        public MacroInputNode entry { get { return allNodes.OfType<MacroInputNode>().FirstOrDefault() ?? AddNode<MacroInputNode>(); } }
        public MacroOutputNode exit { get { return allNodes.OfType<MacroOutputNode>().FirstOrDefault() ?? AddNode<MacroOutputNode>(); } }

        public DynamicParameterDefinition AddInputDefinition(string name, Type type)
        {
            var def = new DynamicParameterDefinition(name, type);
            inputDefinitions.Add(def);
            entry.GatherPorts();
            return def;
        }

        public DynamicParameterDefinition AddOutputDefinition(string name, Type type)
        {
            var def = new DynamicParameterDefinition(name, type);
            outputDefinitions.Add(def);
            exit.GatherPorts();
            return def;
        }

        /// Enters the macro through the entry node's flow output with this ID.
        public void EnterInput(string ID, Flow f) { (entry.GetOutputPort(ID) as FlowOutput)?.Call(f); }

        /// The value reaching the exit node's value input with this ID.
        public object GetExitValue(string ID) { return (exit.GetInputPort(ID) as ValueInput)?.value; }
    }

    [DoNotList]
    [Name("Macro In")]
    public class MacroInputNode : FlowNode
    {
        private Macro macro { get { return graph as Macro; } }
        public override bool allowAsPrime { get { return false; } }

        protected override void RegisterPorts()
        {
            if (macro == null) { return; }
            foreach (var def in macro.inputDefinitions)
            {
                var d = def;
                if (d.type == typeof(Flow)) { AddFlowOutput(d.name, d.ID); }
                else { AddValueOutput(d.name, d.type, () => macro.entryValueGetter?.Invoke(d.ID), d.ID); }
            }
        }
    }

    [DoNotList]
    [Name("Macro Out")]
    public class MacroOutputNode : FlowNode
    {
        private Macro macro { get { return graph as Macro; } }

        protected override void RegisterPorts()
        {
            if (macro == null) { return; }
            foreach (var def in macro.outputDefinitions)
            {
                var d = def;
                if (d.type == typeof(Flow)) { AddFlowInput(d.name, d.ID, f => macro.exitFlowHandler?.Invoke(d.ID, f)); }
                else { AddValueInput(d.name, d.type, d.ID); }
            }
        }
    }

    /// A node that runs a macro instance: its ports mirror the macro's input/output definitions.
    [DoNotList]
    public class MacroNodeWrapper : FlowNode, IGraphAssignable
    {
        [SerializeField] private Macro _macro;
        [NonSerialized] private Macro _instance;
        [SerializeField] private List<BBMappingParameter> _variablesMap;

        public Macro macro
        {
            get { return _macro; }
            set { if (_macro != value) { _macro = value; _instance = null; GatherPorts(); } }
        }

        Graph IGraphAssignable.subGraph { get { return _macro; } set { macro = value as Macro; } }
        Graph IGraphAssignable.currentInstance { get { return _instance; } set { _instance = value as Macro; } }
        /// <summary>
        /// Reading instances gives a new empty dictionary every time and assignments to it are
        /// dropped, so GetInstance keeps only the one copy held in _instance; the library's
        /// IGraphAssignable implementations store instances in this dictionary, keyed by the source
        /// graph.
        /// </summary>
        Dictionary<Graph, Graph> IGraphAssignable.instances { get { return new Dictionary<Graph, Graph>(); } set { } }
        BBParameter IGraphAssignable.subGraphParameter { get { return null; } }
        List<BBMappingParameter> IGraphAssignable.variablesMap { get { return _variablesMap; } set { _variablesMap = value; } }

        public override string name { get { var m = ((IGraphAssignable)this).subGraph; return m != null ? m.name : "No Macro"; } }
        public override string description { get { var m = ((IGraphAssignable)this).subGraph; return m != null && !string.IsNullOrEmpty(m.comments) ? m.comments : base.description; } }

        /// The running copy of the macro, made on first use.
        private Macro GetInstance()
        {
            var assignable = (IGraphAssignable)this;
            var instance = assignable.currentInstance as Macro;
            if (instance == null)
            {
                var source = assignable.subGraph as Macro;
                if (source == null) { return null; }
                instance = Graph.Clone(source, graph);
                assignable.currentInstance = instance;
            }
            instance.parentGraph = graph;
            return instance;
        }

        protected override void RegisterPorts()
        {
            var source = ((IGraphAssignable)this).currentInstance as Macro ?? ((IGraphAssignable)this).subGraph as Macro;
            if (source == null) { return; }
            var valueInputs = new Dictionary<string, ValueInput>();
            var flowOutputs = new Dictionary<string, FlowOutput>();
            foreach (var def in source.inputDefinitions)
            {
                var d = def;
                if (d.type == typeof(Flow)) { AddFlowInput(d.name, d.ID, f => { var m = StartInstance(); m?.EnterInput(d.ID, f); }); }
                else { valueInputs[d.ID] = AddValueInput(d.name, d.type, d.ID); }
            }
            foreach (var def in source.outputDefinitions)
            {
                var d = def;
                if (d.type == typeof(Flow)) { flowOutputs[d.ID] = AddFlowOutput(d.name, d.ID); }
                else { AddValueOutput(d.name, d.type, () => StartInstance()?.GetExitValue(d.ID), d.ID); }
            }
            _valueInputs = valueInputs;
            _flowOutputs = flowOutputs;
        }

        [NonSerialized] private Dictionary<string, ValueInput> _valueInputs;
        [NonSerialized] private Dictionary<string, FlowOutput> _flowOutputs;

        private Macro StartInstance()
        {
            var m = GetInstance();
            if (m == null) { return null; }
            m.entryValueGetter = id => _valueInputs != null && _valueInputs.TryGetValue(id, out var p) ? p.value : null;
            m.exitFlowHandler = (id, f) => { if (_flowOutputs != null && _flowOutputs.TryGetValue(id, out var p)) { p.Call(f); } };
            if (!m.isRunning && graph != null) { m.StartGraph(graph.agent, graph.blackboard, Graph.UpdateMode.Manual); }
            return m;
        }

        public override void OnGraphStarted() { StartInstance(); }
        public override void OnGraphStoped() { (((IGraphAssignable)this).currentInstance)?.Stop(); }
        public override void OnGraphPaused() { (((IGraphAssignable)this).currentInstance)?.Pause(); }
        public override void OnGraphUnpaused() { (((IGraphAssignable)this).currentInstance)?.Resume(); }
    }
}

namespace NodeCanvas.BehaviourTrees
{
    /// A behaviour tree: the root node is ticked every update; when it finishes the tree repeats (or stops).
    public class BehaviourTree : Graph
    {
        public bool repeat = true;
        public float updateInterval;
        [NonSerialized] private float _intervalCounter;

        public event Action<BehaviourTree, Status> onRootStatusChanged;
        public Status rootStatus { get; private set; } = Status.Resting;

        public override Type baseNodeType { get { return typeof(BTNode); } }
        public override bool requiresAgent { get { return true; } }
        public override bool requiresPrimeNode { get { return true; } }
        public override bool isTree { get { return true; } }

        protected override void OnGraphStarted() { _intervalCounter = updateInterval; rootStatus = Status.Resting; }

        protected override void OnGraphUpdate()
        {
            if (primeNode == null) { return; }
            _intervalCounter += Time.deltaTime;
            if (_intervalCounter < updateInterval) { return; }
            _intervalCounter = 0;
            if (primeNode.status != Status.Running) { primeNode.Reset(); }
            var s = primeNode.Execute(agent, blackboard);
            if (s != rootStatus) { rootStatus = s; onRootStatusChanged?.Invoke(this, s); }
            if (!repeat && s != Status.Running) { Stop(s == Status.Success); }
        }
    }

    public abstract class BTNode : Node
    {
        public override Type outConnectionType { get { return typeof(BTConnection); } }
        public override int maxInConnections { get { return 1; } }
        public override int maxOutConnections { get { return 0; } }
    }

    public class BTConnection : Connection { }

    /// Runs an action task as a leaf.
    public class ActionNode : BTNode, ITaskAssignable<ActionTask>
    {
        [SerializeField] private ActionTask _action;
        public Task task { get { return _action; } set { _action = value as ActionTask; } }
        public ActionTask action { get { return _action; } set { _action = value; } }

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            if (_action == null) { return Status.Optional; }
            return _action.Execute(agent, blackboard);
        }

        protected override void OnReset() { _action?.Reset(); }
    }

    /// Checks a condition task as a leaf.
    public class ConditionNode : BTNode, ITaskAssignable<ConditionTask>
    {
        [SerializeField] private ConditionTask _condition;
        public Task task { get { return _condition; } set { _condition = value as ConditionTask; } }

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            if (_condition == null) { return Status.Optional; }
            return _condition.CheckCondition(agent, blackboard) ? Status.Success : Status.Failure;
        }
    }

    /// Runs children in order until one fails.
    public class Sequencer : BTNode
    {
        [NonSerialized] private int _index;
        /// <summary>
        /// This Sequencer has no dynamic or random option, unlike the library's, which can re-check
        /// earlier children on each tick or shuffle child order on reset; here children always run
        /// in connection order, resuming at _index.
        /// </summary>
        public override int maxOutConnections { get { return -1; } }

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            for (; _index < outConnections.Count; _index++)
            {
                var s = outConnections[_index].Execute(agent, blackboard);
                if (s == Status.Running || s == Status.Failure) { return s; }
            }
            return Status.Success;
        }

        protected override void OnReset() { _index = 0; }
    }

    /// Runs children in order until one succeeds.
    public class Selector : BTNode
    {
        [NonSerialized] private int _index;
        /// <summary>
        /// This Selector has no dynamic or random option either, unlike the library's; children
        /// always run in connection order, resuming at _index.
        /// </summary>
        public override int maxOutConnections { get { return -1; } }

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            for (; _index < outConnections.Count; _index++)
            {
                var s = outConnections[_index].Execute(agent, blackboard);
                if (s == Status.Running || s == Status.Success) { return s; }
            }
            return Status.Failure;
        }

        protected override void OnReset() { _index = 0; }
    }

    public class BehaviourTreeOwner : GraphOwner<BehaviourTree> { }
}

namespace NodeCanvas.StateMachines
{
    /// A finite state machine: the current state is updated each tick and transitions through FSMConnections.
    public class FSM : Graph
    {
        [NonSerialized] private FSMState _currentState;
        [NonSerialized] private FSMState _previousState;

        public event Action<IState> onStateEnter;
        public event Action<IState> onStateExit;

        public override Type baseNodeType { get { return typeof(FSMState); } }
        public override bool requiresAgent { get { return false; } }
        public override bool requiresPrimeNode { get { return true; } }

        public FSMState currentState { get { return _currentState; } }
        public FSMState previousState { get { return _previousState; } }
        public string currentStateName { get { return _currentState?.name; } }

        protected override void OnGraphStarted()
        {
            var start = primeNode as FSMState ?? allNodes.OfType<FSMState>().FirstOrDefault(s => s.allowAsPrime);
            if (start != null) { EnterState(start); }
        }

        [NonSerialized] private List<Action> _updatables;

        /// Updates the current state, then nodes implementing IUpdatable (background states).
        protected override void OnGraphUpdate()
        {
            if (_currentState != null) { _currentState.Update(); }
            if (_updatables == null) { _updatables = CollectNodeUpdates(); }
            foreach (var u in _updatables.ToArray()) { if (isRunning) { u(); } }
        }

        protected override void OnGraphStoped()
        {
            if (_currentState != null) { var s = _currentState; _currentState = null; s.Exit(); onStateExit?.Invoke(s); }
            _previousState = null;
        }

        /// Leaves the current state and enters newState.
        public bool EnterState(FSMState newState)
        {
            if (!isRunning || newState == null) { return false; }
            if (_currentState != null)
            {
                var old = _currentState;
                _currentState = null;
                old.Exit();
                onStateExit?.Invoke(old);
                _previousState = old;
            }
            _currentState = newState;
            newState.Enter();
            onStateEnter?.Invoke(newState);
            return true;
        }

        public FSMState TriggerState(string stateName)
        {
            var state = allNodes.OfType<FSMState>().FirstOrDefault(s => s.name == stateName);
            if (state != null) { EnterState(state); }
            return state;
        }

        public FSMState GetStateWithName(string stateName) { return allNodes.OfType<FSMState>().FirstOrDefault(s => s.name == stateName); }
    }

    public interface IState
    {
        string name { get; }
        string tag { get; }
        float elapsedTime { get; }
        FSM FSM { get; }
        Status status { get; }
    }

    /// A state of an FSM: OnEnter/OnUpdate/OnExit; leaves through the first transition whose condition passes.
    public abstract class FSMState : Node, IState
    {
        [NonSerialized] private float _enterTime;

        public FSM FSM { get { return graph as FSM; } }
        public float elapsedTime { get { return status == Status.Running && graph != null ? graph.elapsedTime - _enterTime : 0f; } }
        public override Type outConnectionType { get { return typeof(FSMConnection); } }
        public override bool allowAsPrime { get { return true; } }

        internal void Enter()
        {
            _enterTime = graph != null ? graph.elapsedTime : 0f;
            status = Status.Running;
            OnEnter();
            if (status == Status.Running) { CheckTransitions(); }
        }

        internal void Update()
        {
            if (status != Status.Running) { return; }
            if (CheckTransitions()) { return; }
            OnUpdate();
        }

        internal void Exit()
        {
            status = Status.Resting;
            foreach (var c in outConnections.OfType<FSMConnection>()) { c.condition?.Disable(); }
            OnExit();
        }

        /// Enters the target of the first active transition whose condition passes.
        public bool CheckTransitions()
        {
            foreach (var c in outConnections.OfType<FSMConnection>().ToArray())
            {
                if (!c.isActive) { continue; }
                if (c.condition == null || c.condition.CheckCondition(graphAgent, graphBlackboard))
                {
                    if (c.condition == null && status == Status.Running) { continue; }
                    FSM.EnterState(c.targetNode as FSMState);
                    return true;
                }
            }
            return false;
        }

        /// Marks the state finished; transitions without a condition fire then.
        public void Finish(bool success = true)
        {
            status = success ? Status.Success : Status.Failure;
            foreach (var c in outConnections.OfType<FSMConnection>().ToArray())
            {
                if (c.isActive && c.condition == null) { FSM.EnterState(c.targetNode as FSMState); return; }
            }
        }

        protected virtual void OnEnter() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnExit() { }
    }

    /// A transition; with no condition it fires when the source state finishes.
    public class FSMConnection : Connection, ITaskAssignable<ConditionTask>
    {
        [SerializeField] private ConditionTask _condition;
        public ConditionTask condition { get { return _condition; } set { _condition = value; } }
        public Task task { get { return _condition; } set { _condition = value as ConditionTask; } }
    }

    public class FSMOwner : GraphOwner<FSM>
    {
        public FSMState currentRootState { get { return (graph as FSM)?.currentState; } }
        public FSMState TriggerState(string stateName) { return (graph as FSM)?.TriggerState(stateName); }
    }
}

namespace NodeCanvas.DialogueTrees
{
    /// Placeholder for the dialogue tree graph type (the game uses its own dialog graphs).
    public class DialogueTree : Graph { }
}

namespace NodeCanvas.Tasks.Actions
{
    [Category("✫ Utility")]
    [Description("Waits for the given time, then succeeds.")]
    public class Wait : ActionTask
    {
        public BBParameter<float> waitTime = 1f;
        protected override string info { get { return string.Format("Wait {0} sec.", waitTime); } }
        protected override void OnUpdate() { if (elapsedTime >= waitTime.value) { EndAction(true); } }
    }

    [Category("✫ Blackboard")]
    public class SetBoolean : ActionTask
    {
        [BlackboardOnly] public BBParameter<bool> boolVariable;
        public BBParameter<bool> setTo = true;
        protected override void OnExecute() { boolVariable.value = setTo.value; EndAction(); }
    }

    [Category("✫ Blackboard")]
    public class SetInt : ActionTask
    {
        [BlackboardOnly] public BBParameter<int> valueA;
        public ParadoxNotion.OperationMethod Operation = ParadoxNotion.OperationMethod.Set;
        public BBParameter<int> valueB;
        protected override void OnExecute() { valueA.value = ParadoxNotion.OperationTools.Operate(valueA.value, valueB.value, Operation); EndAction(); }
    }

    [Category("✫ Blackboard")]
    public class SetFloat : ActionTask
    {
        [BlackboardOnly] public BBParameter<float> valueA;
        public ParadoxNotion.OperationMethod Operation = ParadoxNotion.OperationMethod.Set;
        public BBParameter<float> valueB;
        protected override void OnExecute() { valueA.value = ParadoxNotion.OperationTools.Operate(valueA.value, valueB.value, Operation); EndAction(); }
    }
}

namespace NodeCanvas.Tasks.Conditions
{
    [Category("✫ Blackboard")]
    public class CheckBoolean : ConditionTask
    {
        [BlackboardOnly] public BBParameter<bool> valueA;
        public BBParameter<bool> valueB = true;
        protected override bool OnCheck() { return valueA.value == valueB.value; }
    }

    [Category("✫ Blackboard")]
    public class CheckInt : ConditionTask
    {
        [BlackboardOnly] public BBParameter<int> valueA;
        public ParadoxNotion.CompareMethod checkType = ParadoxNotion.CompareMethod.EqualTo;
        public BBParameter<int> valueB;
        protected override bool OnCheck() { return ParadoxNotion.OperationTools.Compare(valueA.value, valueB.value, checkType); }
    }

    [Category("✫ Blackboard")]
    public class CheckFloat : ConditionTask
    {
        [BlackboardOnly] public BBParameter<float> valueA;
        public ParadoxNotion.CompareMethod checkType = ParadoxNotion.CompareMethod.EqualTo;
        public BBParameter<float> valueB;
        [SliderField(0, 0.1f)] public float differenceThreshold = 0.05f;
        protected override bool OnCheck() { return ParadoxNotion.OperationTools.Compare(valueA.value, valueB.value, checkType, differenceThreshold); }
    }
}

namespace NodeCanvas
{
    /// Framework-wide constants.
    public static class NodeCanvasInfo
    {
        public const string Version = "stand-in";
    }
}

namespace NodeCanvas.Framework.Internal
{
    /// The result of a task or node check that is missing its type (kept for graphs saved with unknown types).
    [DoNotList]
    public class MissingNode : Node { public string missingType; }
}
