// Stand-in for NodeCanvas tasks: Task, ActionTask(<T>), ConditionTask(<T>), Status, ITaskSystem, ITaskAssignable.
using System;
using System.Reflection;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public enum Status { Failure = 0, Success = 1, Running = 2, Resting = 3, Error = 4, Optional = 5 }

    /// Anything that owns tasks: gives them agent, blackboard and time.
    public interface ITaskSystem
    {
        Component agent { get; }
        IBlackboard blackboard { get; }
        float elapsedTime { get; }
        UnityEngine.Object contextObject { get; }
        void UpdateTasksOwner();
    }

    public interface ITaskAssignable
    {
        Task task { get; set; }
    }

    public interface ITaskAssignable<T> : ITaskAssignable where T : Task { }

    [Serializable]
    public abstract class Task
    {
        [SerializeField] private bool _isUserEnabled = true;
        [NonSerialized] private ITaskSystem _ownerSystem;
        [NonSerialized] private Component _currentAgent;
        [NonSerialized] private IBlackboard _blackboard;
        [NonSerialized] private bool _isInitialized;
        [NonSerialized] private Component _initializedAgent;

        public ITaskSystem ownerSystem { get { return _ownerSystem; } }
        public Component ownerSystemAgent { get { return _ownerSystem?.agent; } }
        public IBlackboard ownerSystemBlackboard { get { return _ownerSystem?.blackboard; } }
        public float ownerSystemElapsedTime { get { return _ownerSystem != null ? _ownerSystem.elapsedTime : Time.time; } }

        public bool isUserEnabled { get { return _isUserEnabled; } set { _isUserEnabled = value; } }
        public bool isActive { get { return _isUserEnabled; } set { _isUserEnabled = value; } }

        /// The type the agent must be (or have as a component); null accepts any agent.
        public virtual Type agentType { get { return null; } }

        public Component agent { get { return _currentAgent; } }

        public IBlackboard blackboard
        {
            get { return _blackboard; }
            set
            {
                if (_blackboard != value)
                {
                    _blackboard = value;
                    BBParameter.SetBBFields(this, value);
                }
            }
        }

        public string name
        {
            get
            {
                var att = GetType().GetCustomAttribute<NameAttribute>();
                return att != null ? att.name : GetType().Name;
            }
        }

        public string summaryInfo { get { return info; } }
        protected virtual string info { get { return name; } }
        public virtual string description { get { return GetType().GetCustomAttribute<DescriptionAttribute>()?.description; } }

        public void SetOwnerSystem(ITaskSystem newOwnerSystem)
        {
            _ownerSystem = newOwnerSystem;
            if (newOwnerSystem != null && _blackboard == null) { blackboard = newOwnerSystem.blackboard; }
        }

        public static T Create<T>(ITaskSystem newOwnerSystem) where T : Task { return (T)Create(typeof(T), newOwnerSystem); }

        public static Task Create(Type type, ITaskSystem newOwnerSystem)
        {
            var task = (Task)Activator.CreateInstance(type);
            task.SetOwnerSystem(newOwnerSystem);
            task.OnCreate(newOwnerSystem);
            return task;
        }

        /// A member-wise copy owned by newOwnerSystem.
        public virtual Task Duplicate(ITaskSystem newOwnerSystem)
        {
            // MemberwiseClone is a shallow copy, so any reference-type field a subclass declares
            // (for example a BBParameter) is shared between the copy and the original; NodeCanvas
            // instead duplicates a task by serializing and deserializing it, which gives the copy
            // its own instances.
            var copy = (Task)MemberwiseClone();
            copy._isInitialized = false;
            copy._initializedAgent = null;
            copy._currentAgent = null;
            copy._blackboard = null;
            copy.SetOwnerSystem(newOwnerSystem);
            return copy;
        }

        /// Resolves the agent (the component of agentType on it) and blackboard, then runs OnInit once per agent. False when no valid agent.
        protected bool Set(Component newAgent, IBlackboard newBB)
        {
            blackboard = newBB;
            if (newAgent == null && _ownerSystem != null) { newAgent = _ownerSystem.agent; }
            var type = agentType;
            Component resolved = newAgent;
            if (type != null && newAgent != null && !type.IsInstanceOfType(newAgent))
            {
                resolved = newAgent.GetComponent(type);
            }
            if (type != null && resolved == null)
            {
                _currentAgent = null;
                return false;
            }
            _currentAgent = resolved;
            if (!_isInitialized || !ReferenceEquals(_initializedAgent, resolved))
            {
                _isInitialized = true;
                _initializedAgent = resolved;
                var error = OnInit();
                if (error != null)
                {
                    Debug.LogError(string.Format("Task '{0}' failed to initialize: {1}", name, error));
                    return false;
                }
            }
            return true;
        }

        protected virtual string OnInit() { return null; }
        public virtual void OnCreate(ITaskSystem ownerSystem) { }
        public virtual void OnValidate(ITaskSystem ownerSystem) { }
        public virtual string GetWarningOrError() { return null; }

        public override string ToString() { return summaryInfo; }
    }

    [Serializable]
    public abstract class ActionTask : Task
    {
        [NonSerialized] private Status _status = Status.Resting;
        [NonSerialized] private float _timeStarted;
        [NonSerialized] private bool _isPaused;
        [NonSerialized] private Action<bool> _finishCallback;

        public Status status { get { return _status; } }
        public bool isRunning { get { return _status == Status.Running; } }
        public bool isPaused { get { return _isPaused; } }
        public float elapsedTime { get { return _status == Status.Running ? ownerSystemElapsedTime - _timeStarted : 0f; } }

        /// Runs the action for agent/blackboard; while it runs, each further call updates it.
        public Status Execute(Component agent, IBlackboard blackboard)
        {
            if (!isUserEnabled) { return Status.Optional; }
            if (_isPaused)
            {
                _isPaused = false;
                OnResume();
            }
            if (_status == Status.Running)
            {
                OnUpdate();
                return _status;
            }
            if (!Set(agent, blackboard))
            {
                _status = Status.Failure;
                return Status.Error;
            }
            _timeStarted = ownerSystemElapsedTime;
            _status = Status.Running;
            OnExecute();
            if (_status == Status.Running) { OnUpdate(); }
            return _status;
        }

        public Status ExecuteAction(Component agent, IBlackboard blackboard) { return Execute(agent, blackboard); }

        /// Runs the action and calls back when it ends, ticked by the MonoManager while running.
        public void ExecuteIndependent(Component agent, IBlackboard blackboard, Action<bool> callback)
        {
            if (isRunning) { return; }
            _finishCallback = callback;
            var result = Execute(agent, blackboard);
            if (result == Status.Running)
            {
                Action tick = null;
                tick = () =>
                {
                    if (!isRunning) { ParadoxNotion.Services.MonoManager.current.onUpdate -= tick; return; }
                    Execute(agent, blackboard);
                };
                ParadoxNotion.Services.MonoManager.current.onUpdate += tick;
            }
        }

        public void EndAction() { EndAction(true); }
        public void EndAction(bool success) { EndAction((bool?)success); }

        /// Ends the action with success/failure; null ends it as interrupted.
        public void EndAction(bool? success)
        {
            if (_status != Status.Running)
            {
                if (success.HasValue) { _status = success.Value ? Status.Success : Status.Failure; }
                return;
            }
            _isPaused = false;
            _status = success == true ? Status.Success : Status.Failure;
            OnStop(success == null);
            OnStop();
            var cb = _finishCallback;
            _finishCallback = null;
            cb?.Invoke(success == true);
        }

        public void Pause()
        {
            if (_status == Status.Running && !_isPaused)
            {
                _isPaused = true;
                OnPause();
            }
        }

        /// Resting again; a running action is interrupted.
        public void Reset()
        {
            if (_status == Status.Running) { EndAction(null); }
            _status = Status.Resting;
        }

        protected virtual void OnExecute() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnStop() { }
        protected virtual void OnStop(bool interrupted) { }
        protected virtual void OnPause() { }
        protected virtual void OnResume() { }
    }

    [Serializable]
    public abstract class ActionTask<T> : ActionTask where T : class
    {
        public sealed override Type agentType { get { return typeof(T); } }
        public new T agent { get { return base.agent as T; } }
    }

    [Serializable]
    public abstract class ConditionTask : Task
    {
        [SerializeField] private bool _invert;
        [NonSerialized] private int _yieldReturn = -1;

        public bool invert { get { return _invert; } set { _invert = value; } }

        /// Checks the condition for agent/blackboard (inverted if set); false when the agent is invalid.
        public bool CheckCondition(Component agent, IBlackboard blackboard)
        {
            if (!isUserEnabled) { return false; }
            if (!Set(agent, blackboard)) { return false; }
            if (_yieldReturn != -1)
            {
                bool yielded = invert ? _yieldReturn != 1 : _yieldReturn == 1;
                _yieldReturn = -1;
                return yielded;
            }
            return invert ? !OnCheck() : OnCheck();
        }

        public bool Check(Component agent, IBlackboard blackboard) { return CheckCondition(agent, blackboard); }

        /// Makes the next check return value (for event-driven conditions).
        protected void YieldReturn(bool value) { _yieldReturn = value ? 1 : 0; }

        public void Enable(Component agent, IBlackboard bb) { if (Set(agent, bb)) { OnEnable(); } }
        public void Disable() { OnDisable(); }

        protected virtual bool OnCheck() { return true; }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    [Serializable]
    public abstract class ConditionTask<T> : ConditionTask where T : class
    {
        public sealed override Type agentType { get { return typeof(T); } }
        public new T agent { get { return base.agent as T; } }
    }
}
