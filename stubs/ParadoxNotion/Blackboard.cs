// Stand-in for NodeCanvas blackboards: IBlackboard, Blackboard, Variable, BBParameter and their lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    [Serializable]
    public abstract class Variable
    {
        [SerializeField] private string _name;
        [SerializeField] private string _id;
        [SerializeField] private bool _isPublic;

        public event Action<string> onNameChanged;
        public event Action<object> onValueChanged;
        public event Action<Variable> onDestroy;

        public string name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; onNameChanged?.Invoke(value); } }
        }

        public string ID
        {
            get { if (string.IsNullOrEmpty(_id)) { _id = Guid.NewGuid().ToString(); } return _id; }
            set { _id = value; }
        }

        public bool isExposedPublic { get { return _isPublic; } set { _isPublic = value; } }
        /// <summary>
        /// Always false in this stub, which has no way to bind a variable to a field or property of
        /// propertiesBindTarget, so every read and write goes to the stored value. In NodeCanvas
        /// this is true whenever the variable has a bound property path, and its value then comes
        /// from and goes to that member.
        /// </summary>
        public bool isPropertyBound { get { return false; } }
        public object value { get { return GetValueBoxed(); } set { SetValueBoxed(value); } }
        protected abstract object GetValueBoxed();
        protected abstract void SetValueBoxed(object newValue);
        public abstract Type varType { get; }

        public bool CanConvertTo(Type toType) { return toType == null || toType.IsAssignableFrom(varType) || (value != null && toType.IsInstanceOfType(value)); }
        public bool CanConvertFrom(Type fromType) { return fromType == null || varType.IsAssignableFrom(fromType); }

        protected void NotifyValueChanged(object newValue) { onValueChanged?.Invoke(newValue); }
        internal void NotifyDestroy() { onDestroy?.Invoke(this); }

        /// A copy with the same name, ID and value.
        public Variable Duplicate()
        {
            var copy = (Variable)Activator.CreateInstance(GetType());
            copy._name = _name;
            copy._id = _id;
            copy._isPublic = _isPublic;
            copy.value = value;
            return copy;
        }

        public override string ToString() { return name; }
    }

    [Serializable]
    public class Variable<T> : Variable
    {
        [SerializeField] private T _value;

        public Variable() { }
        public Variable(string name, T value) { this.name = name; _value = value; }

        public new T value
        {
            get { return _value; }
            set
            {
                bool changed = !EqualityComparer<T>.Default.Equals(_value, value);
                _value = value;
                if (changed) { NotifyValueChanged(value); }
            }
        }

        public T GetValue() { return value; }
        public void SetValue(T newValue) { value = newValue; }

        protected override object GetValueBoxed() { return _value; }
        protected override void SetValueBoxed(object newValue) { value = newValue == null ? default(T) : (T)newValue; }

        public override Type varType { get { return typeof(T); } }
    }

    public interface IBlackboard
    {
        event Action<Variable> onVariableAdded;
        event Action<Variable> onVariableRemoved;
        string identifier { get; }
        IBlackboard parent { get; }
        Dictionary<string, Variable> variables { get; set; }
        UnityEngine.Object unityContextObject { get; }
        Component propertiesBindTarget { get; }
        string independantVariablesFieldName { get; }
        void TryInvokeOnVariableAdded(Variable variable);
        void TryInvokeOnVariableRemoved(Variable variable);
    }

    /// Variable lookups shared by every blackboard; lookups fall back to the parent blackboard.
    public static class IBlackboardExtensions
    {
        public static IEnumerable<IBlackboard> GetAllParents(this IBlackboard bb, bool includeSelf)
        {
            var current = includeSelf ? bb : bb?.parent;
            while (current != null)
            {
                yield return current;
                current = current.parent;
            }
        }

        public static Variable AddVariable(this IBlackboard bb, string varName, Type type)
        {
            if (bb.variables.TryGetValue(varName, out var existing))
            {
                if (existing.varType == type) { return existing; }
                bb.RemoveVariable(varName);
            }
            var variable = (Variable)Activator.CreateInstance(typeof(Variable<>).MakeGenericType(type));
            variable.name = varName;
            bb.variables[varName] = variable;
            bb.TryInvokeOnVariableAdded(variable);
            return variable;
        }

        public static Variable AddVariable(this IBlackboard bb, string varName, object value)
        {
            var variable = bb.AddVariable(varName, value != null ? value.GetType() : typeof(object));
            variable.value = value;
            return variable;
        }

        public static Variable<T> AddVariable<T>(this IBlackboard bb, string varName, T value)
        {
            var variable = bb.AddVariable(varName, typeof(T)) as Variable<T>;
            variable.value = value;
            return variable;
        }

        public static Variable<T> AddVariable<T>(this IBlackboard bb, string varName)
        {
            return bb.AddVariable(varName, typeof(T)) as Variable<T>;
        }

        public static Variable RemoveVariable(this IBlackboard bb, string varName)
        {
            if (bb.variables.TryGetValue(varName, out var variable))
            {
                bb.variables.Remove(varName);
                variable.NotifyDestroy();
                bb.TryInvokeOnVariableRemoved(variable);
            }
            return variable;
        }

        public static Variable GetVariable(this IBlackboard bb, string varName, Type ofType = null)
        {
            foreach (var b in bb.GetAllParents(true))
            {
                if (b.variables != null && varName != null && b.variables.TryGetValue(varName, out var variable))
                {
                    if (ofType == null || variable.CanConvertTo(ofType)) { return variable; }
                }
            }
            return null;
        }

        public static Variable<T> GetVariable<T>(this IBlackboard bb, string varName)
        {
            return bb.GetVariable(varName, typeof(T)) as Variable<T>;
        }

        public static Variable GetVariableByID(this IBlackboard bb, string ID)
        {
            foreach (var b in bb.GetAllParents(true))
            {
                if (b.variables == null) { continue; }
                foreach (var v in b.variables.Values)
                {
                    if (v.ID == ID) { return v; }
                }
            }
            return null;
        }

        public static T GetVariableValue<T>(this IBlackboard bb, string varName)
        {
            var variable = bb.GetVariable(varName);
            if (variable == null || variable.value == null) { return default(T); }
            if (variable is Variable<T> typed) { return typed.value; }
            return variable.value is T t ? t : default(T);
        }

        /// Sets an existing variable (here or in a parent), or adds one here when none exists.
        public static Variable SetVariableValue(this IBlackboard bb, string varName, object value)
        {
            var variable = bb.GetVariable(varName);
            if (variable == null || (value != null && !variable.CanConvertFrom(value.GetType())))
            {
                return bb.AddVariable(varName, value);
            }
            variable.value = value;
            return variable;
        }

        public static string[] GetVariableNames(this IBlackboard bb)
        {
            return bb.GetAllParents(true).SelectMany(b => b.variables.Keys).ToArray();
        }

        public static string[] GetVariableNames(this IBlackboard bb, Type ofType)
        {
            return bb.GetAllParents(true).SelectMany(b => b.variables.Values).Where(v => v.CanConvertTo(ofType)).Select(v => v.name).ToArray();
        }

        /// Replaces this blackboard's variables with copies of the source's.
        public static void OverwriteFrom(this IBlackboard bb, IBlackboard source)
        {
            bb.variables = source.variables.ToDictionary(kv => kv.Key, kv => kv.Value.Duplicate());
        }
    }

    /// A plain (non-component) blackboard, used as a graph's local blackboard.
    [Serializable]
    public class BlackboardSource : IBlackboard
    {
        /// <summary>
        /// Unity's serializer does not save Dictionary fields, so these variables are not stored
        /// with the scene or asset in this stub. NodeCanvas saves blackboard variables through its
        /// own JSON serialization instead.
        /// </summary>
        [SerializeField] private Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();

        public event Action<Variable> onVariableAdded;
        public event Action<Variable> onVariableRemoved;

        public BlackboardSource() { }

        public string identifier { get; set; } = "Blackboard";
        public IBlackboard parent { get; set; }
        public Dictionary<string, Variable> variables { get { return _variables; } set { _variables = value ?? new Dictionary<string, Variable>(); } }
        public UnityEngine.Object unityContextObject { get; set; }
        public Component propertiesBindTarget { get { return unityContextObject as Component; } }
        public string independantVariablesFieldName { get { return null; } }
        public void TryInvokeOnVariableAdded(Variable variable) { onVariableAdded?.Invoke(variable); }
        public void TryInvokeOnVariableRemoved(Variable variable) { onVariableRemoved?.Invoke(variable); }

        /// A copy holding duplicates of every variable.
        public BlackboardSource Clone()
        {
            var copy = new BlackboardSource { identifier = identifier, parent = parent, unityContextObject = unityContextObject };
            foreach (var kv in _variables) { copy._variables[kv.Key] = kv.Value.Duplicate(); }
            return copy;
        }

        public override string ToString() { return identifier; }
    }

    /// The blackboard component.
    public class Blackboard : MonoBehaviour, IBlackboard
    {
        /// <summary>
        /// The component keeps its variables in this plain field, so they share the limit noted on
        /// BlackboardSource. The NodeCanvas component keeps them as serialized JSON plus a list of
        /// object references and rebuilds them on load.
        /// </summary>
        [SerializeField] private BlackboardSource _blackboard = new BlackboardSource();
        [SerializeField] private Blackboard _parentBlackboard;

        public event Action<Variable> onVariableAdded;
        public event Action<Variable> onVariableRemoved;

        public string identifier { get { return name; } }
        public IBlackboard parent { get { return _parentBlackboard; } }
        public Blackboard parentBlackboard { get { return _parentBlackboard; } set { _parentBlackboard = value; } }
        public Dictionary<string, Variable> variables { get { return _blackboard.variables; } set { _blackboard.variables = value; } }
        public UnityEngine.Object unityContextObject { get { return this; } }
        public Component propertiesBindTarget { get { return this; } }
        public string independantVariablesFieldName { get { return null; } }
        public void TryInvokeOnVariableAdded(Variable variable) { onVariableAdded?.Invoke(variable); }
        public void TryInvokeOnVariableRemoved(Variable variable) { onVariableRemoved?.Invoke(variable); }

        public Variable AddVariable(string varName, Type type) { return IBlackboardExtensions.AddVariable(this, varName, type); }
        public Variable AddVariable(string varName, object value) { return IBlackboardExtensions.AddVariable(this, varName, value); }
        public Variable RemoveVariable(string varName) { return IBlackboardExtensions.RemoveVariable(this, varName); }
        public Variable GetVariable(string varName, Type ofType = null) { return IBlackboardExtensions.GetVariable(this, varName, ofType); }
        public Variable<T> GetVariable<T>(string varName) { return IBlackboardExtensions.GetVariable<T>(this, varName); }
        public T GetVariableValue<T>(string varName) { return IBlackboardExtensions.GetVariableValue<T>(this, varName); }
        public Variable SetVariableValue(string varName, object value) { return IBlackboardExtensions.SetVariableValue(this, varName, value); }
        public string[] GetVariableNames() { return IBlackboardExtensions.GetVariableNames(this); }
    }

    /// A task/node parameter: either its own value or the blackboard variable it names.
    [Serializable]
    public abstract class BBParameter
    {
        [SerializeField] private string _name;
        [SerializeField] private string _targetVariableID;
        [NonSerialized] private IBlackboard _bb;
        [NonSerialized] private Variable _varRef;

        public string name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; _varRef = null; } }
        }

        public string targetVariableID { get { return _targetVariableID; } set { _targetVariableID = value; } }

        public IBlackboard bb
        {
            get { return _bb; }
            set { if (_bb != value) { _bb = value; _varRef = null; } }
        }

        /// The bound variable, resolved by name in the blackboard (null when none).
        public Variable varRef
        {
            get
            {
                if (_varRef == null && useBlackboard && _bb != null)
                {
                    _varRef = _bb.GetVariable(_name, varType);
                    if (_varRef == null && !string.IsNullOrEmpty(_targetVariableID)) { _varRef = _bb.GetVariableByID(_targetVariableID); }
                    if (_varRef != null) { _targetVariableID = _varRef.ID; }
                }
                return _varRef;
            }
            set
            {
                _varRef = value;
                _name = value?.name;
                _targetVariableID = value?.ID;
            }
        }

        public bool useBlackboard
        {
            // Here an empty name counts as not using the blackboard. NodeCanvas returns true for
            // any non-null name, so there a parameter set to NONE (empty name) still counts as
            // reading from the blackboard. As a result, in this stub setting useBlackboard to true
            // on a null name stores string.Empty, yet the getter still returns false and value
            // reads and writes go to the local field.
            get { return !string.IsNullOrEmpty(_name); }
            set
            {
                if (value && _name == null) { _name = string.Empty; }
                if (!value) { _name = null; _varRef = null; }
            }
        }

        public bool isNone { get { return _name == string.Empty; } }
        public bool isNull { get { return ObjectIsNull(value); } }
        public bool isDefined { get { return !string.IsNullOrEmpty(_name); } }
        public bool isPresumedDynamic { get { return useBlackboard && _bb != null && varRef == null; } }
        public abstract Type varType { get; }

        public object value { get { return GetValueBoxed(); } set { SetValueBoxed(value); } }
        protected abstract object GetValueBoxed();
        protected abstract void SetValueBoxed(object newValue);

        /// A new variable in bb for this parameter's name, taking its current value.
        public Variable PromoteToVariable(IBlackboard targetBB)
        {
            if (targetBB == null || string.IsNullOrEmpty(_name)) { return null; }
            var variable = targetBB.AddVariable(_name, varType);
            _bb = targetBB;
            _varRef = variable;
            _targetVariableID = variable.ID;
            return variable;
        }

        internal static bool ObjectIsNull(object o)
        {
            if (o is UnityEngine.Object uo) { return uo == null; }
            return o == null;
        }

        private static readonly Dictionary<Type, FieldInfo[]> paramFields = new Dictionary<Type, FieldInfo[]>();

        /// Sets bb on every BBParameter field (and list/array of them) of target.
        public static void SetBBFields(object target, IBlackboard bb)
        {
            if (target == null) { return; }
            foreach (var field in GetParamFields(target.GetType()))
            {
                var v = field.GetValue(target);
                if (v is BBParameter p) { p.bb = bb; }
                else if (v is IEnumerable list)
                {
                    foreach (var item in list) { if (item is BBParameter ip) { ip.bb = bb; } }
                }
            }
        }

        private static FieldInfo[] GetParamFields(Type type)
        {
            lock (paramFields)
            {
                if (!paramFields.TryGetValue(type, out var fields))
                {
                    var list = new List<FieldInfo>();
                    for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    {
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            var ft = f.FieldType;
                            if (typeof(BBParameter).IsAssignableFrom(ft)) { list.Add(f); }
                            else if (ft.IsArray && typeof(BBParameter).IsAssignableFrom(ft.GetElementType())) { list.Add(f); }
                            else if (ft.IsGenericType && typeof(IEnumerable).IsAssignableFrom(ft) && ft.GetGenericArguments().Any(a => typeof(BBParameter).IsAssignableFrom(a))) { list.Add(f); }
                        }
                    }
                    fields = list.ToArray();
                    paramFields[type] = fields;
                }
                return fields;
            }
        }

        public override string ToString()
        {
            if (isNone) { return "<b>NONE</b>"; }
            if (useBlackboard) { return "$" + _name; }
            var v = value;
            return ObjectIsNull(v) ? "NULL" : v.ToString();
        }
    }

    [Serializable]
    public class BBParameter<T> : BBParameter
    {
        [SerializeField] protected T _value;

        public BBParameter() { }
        public BBParameter(T value) { _value = value; }

        public new T value
        {
            get
            {
                if (useBlackboard)
                {
                    var v = varRef;
                    if (v is Variable<T> typed) { return typed.value; }
                    if (v != null && v.value is T t) { return t; }
                    return default(T);
                }
                return _value;
            }
            set
            {
                if (useBlackboard)
                {
                    var v = varRef ?? PromoteToVariable(bb);
                    if (v != null) { v.value = value; return; }
                    return;
                }
                _value = value;
            }
        }

        public T GetValue() { return value; }
        public void SetValue(T newValue) { value = newValue; }

        public override Type varType { get { return typeof(T); } }
        protected override object GetValueBoxed() { return value; }
        protected override void SetValueBoxed(object newValue) { value = newValue == null ? default(T) : (T)newValue; }

        public static implicit operator BBParameter<T>(T value) { return new BBParameter<T> { value = value }; }
    }

    /// Maps a variable of a sub graph to a parameter of the parent.
    [Serializable]
    public class BBMappingParameter : BBObjectParameter
    {
        [SerializeField] private string _targetSubGraphVariableID;
        [SerializeField] private bool _canRead = true;
        [SerializeField] private bool _canWrite = true;

        public BBMappingParameter() { }
        public BBMappingParameter(Variable subVariable)
        {
            _targetSubGraphVariableID = subVariable.ID;
            SetType(subVariable.varType);
        }

        public string targetSubGraphVariableID { get { return _targetSubGraphVariableID; } }
        public bool canRead { get { return _canRead; } set { _canRead = value; } }
        public bool canWrite { get { return _canWrite; } set { _canWrite = value; } }
    }

    /// A parameter whose type is chosen at runtime.
    [Serializable]
    public class BBObjectParameter : BBParameter<object>
    {
        /// <summary>
        /// Unity's serializer cannot save a System.Type field, so the chosen type does not survive
        /// serialization in this stub and varType falls back to object. NodeCanvas saves this type
        /// through its own serializer.
        /// </summary>
        [SerializeField] private Type _type;
        public BBObjectParameter() { }
        public BBObjectParameter(Type t) { SetType(t); }
        public void SetType(Type t) { _type = t ?? typeof(object); }
        public override Type varType { get { return _type ?? typeof(object); } }
    }
}
