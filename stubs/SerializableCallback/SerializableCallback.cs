// Stand-in for SerializableCallback: callbacks and events that call a method, chosen by name, on a target object through reflection.
using System;
using System.Reflection;
using UnityEngine;

namespace SerializableCallback
{
    /// <summary>A target object and method name; persistent arguments are used when the call passes none (static calls need a null target and a Type in typeName).</summary>
    [Serializable]
    public abstract class SerializableCallbackBase
    {
        [SerializeField] protected UnityEngine.Object _target;
        [SerializeField] protected string _methodName;
        [SerializeField] protected string _typeName;
        [SerializeField] protected bool _dynamic = true;
        protected object[] _args = new object[0];

        private MethodInfo cached;
        private Type cachedType;
        private string cachedName;

        public UnityEngine.Object target { get => _target; set { _target = value; cached = null; } }
        public string methodName { get => _methodName; set { _methodName = value; cached = null; } }
        public string typeName { get => _typeName; set { _typeName = value; cached = null; } }
        public bool dynamic { get => _dynamic; set => _dynamic = value; }
        public object[] Args { get => _args; set => _args = value ?? new object[0]; }

        public void SetMethod(UnityEngine.Object target, string methodName, bool dynamic, params object[] args)
        {
            _target = target;
            _methodName = methodName;
            _dynamic = dynamic;
            Args = args;
            cached = null;
        }

        public void ClearCache() { cached = null; }

        protected abstract Type ReturnType { get; }

        /// <summary>Finds a public or private method of that name whose parameters accept the argument types, and calls it.</summary>
        protected object InvokeMethod(Type[] parameterTypes, object[] args)
        {
            if (string.IsNullOrEmpty(_methodName)) return null;
            Type type = _target != null ? _target.GetType() : (string.IsNullOrEmpty(_typeName) ? null : Type.GetType(_typeName));
            if (type == null) return null;
            // Here the stored arguments replace the call's own only when the call passes none, so
            // a non-dynamic callback invoked with an argument still receives that argument. In
            // SerializableCallback, a non-dynamic callback always calls with its stored arguments
            // and ignores the ones passed to Invoke.
            if (!_dynamic && _args.Length > 0 && (args == null || args.Length == 0))
            {
                args = _args;
                parameterTypes = Array.ConvertAll(_args, a => a?.GetType() ?? typeof(object));
            }
            if (cached == null || cachedType != type || cachedName != _methodName)
            {
                cached = Find(type, parameterTypes);
                cachedType = type;
                cachedName = _methodName;
            }
            if (cached == null)
            {
                Debug.LogError("SerializableCallback: no method " + type.Name + "." + _methodName + " fits the call");
                return null;
            }
            // Because the call goes through MethodInfo.Invoke, an exception thrown by the target
            // method arrives wrapped in a TargetInvocationException. SerializableCallback calls
            // through a cached delegate, which lets such exceptions through unwrapped.
            return cached.Invoke(cached.IsStatic ? null : _target, args);
        }

        private MethodInfo Find(Type type, Type[] parameterTypes)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != _methodName || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != parameterTypes.Length) continue;
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++) ok = ps[i].ParameterType.IsAssignableFrom(parameterTypes[i]);
                    if (ok && (ReturnType == typeof(void) || ReturnType.IsAssignableFrom(m.ReturnType))) return m;
                }
            }
            return null;
        }

        protected T Result<T>(object value) => value is T t ? t : default;
    }

    [Serializable]
    public class SerializableCallback<TReturn> : SerializableCallbackBase
    {
        protected override Type ReturnType => typeof(TReturn);
        public TReturn Invoke() => Result<TReturn>(InvokeMethod(Type.EmptyTypes, new object[0]));
    }

    [Serializable]
    public class SerializableCallback<T0, TReturn> : SerializableCallbackBase
    {
        protected override Type ReturnType => typeof(TReturn);
        public TReturn Invoke(T0 arg0) => Result<TReturn>(InvokeMethod(new[] { typeof(T0) }, new object[] { arg0 }));
    }

    [Serializable]
    public class SerializableCallback<T0, T1, TReturn> : SerializableCallbackBase
    {
        protected override Type ReturnType => typeof(TReturn);
        public TReturn Invoke(T0 arg0, T1 arg1) => Result<TReturn>(InvokeMethod(new[] { typeof(T0), typeof(T1) }, new object[] { arg0, arg1 }));
    }

    [Serializable]
    public class SerializableEvent : SerializableCallbackBase
    {
        protected override Type ReturnType => typeof(void);
        public void Invoke() => InvokeMethod(Type.EmptyTypes, new object[0]);
    }

    [Serializable]
    public class SerializableEvent<T0> : SerializableCallbackBase
    {
        protected override Type ReturnType => typeof(void);
        public void Invoke(T0 arg0) => InvokeMethod(new[] { typeof(T0) }, new object[] { arg0 });
    }
}
