// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined = 0, Void = 1, Object = 2, Int = 3, Float = 4, String = 5, Bool = 6 }
    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    // A listener set up like one made in the inspector: an object and a method name. It is serialized, so Instantiate
    // carries it over and points it at the clone when the target is inside the cloned hierarchy.
    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string methodName;
        public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;
        [NonSerialized] MethodInfo m_Method;

        public void Invoke(object[] args)
        {
            if (callState == UnityEventCallState.Off || target == null) return;
            if (m_Method == null || !m_Method.DeclaringType.IsInstanceOfType(target))
            {
                m_Method = null;
                // The method is matched by name and parameter count alone (or by having no
                // parameters), taking the first one found from the most derived type upward, with
                // no check of parameter types; Unity resolves a persistent call from its stored
                // listener mode and argument types.
                for (var t = target.GetType(); t != null && m_Method == null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == methodName && (mi.GetParameters().Length == args.Length || mi.GetParameters().Length == 0)) { m_Method = mi; break; }
                if (m_Method == null) return;
            }
            m_Method.Invoke(target, m_Method.GetParameters().Length == 0 ? null : args);
        }
    }

    [Serializable]
    public abstract class UnityEventBase : ISerializationCallbackReceiver
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal List<PersistentCall> Persistent => m_PersistentCalls ?? (m_PersistentCalls = new List<PersistentCall>());
        internal void InvokePersistent(params object[] args)
        {
            foreach (var pc in Persistent.ToArray())
            {
                try { pc.Invoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, pc.target); }
            }
        }

        // Runtime listeners (not serialized, so Instantiate does not carry them over, as in Unity).
        [NonSerialized] internal List<Delegate> m_Listeners = new List<Delegate>();

        internal List<Delegate> Listeners => m_Listeners ?? (m_Listeners = new List<Delegate>());
        internal void Add(Delegate d) { if (d != null) Listeners.Add(d); }
        /// <summary>
        /// Only the most recently added equal delegate is removed, so a listener added twice still
        /// runs once after one RemoveListener; Unity removes every matching runtime listener.
        /// </summary>
        internal void Remove(Delegate d)
        {
            var l = Listeners;
            for (int i = l.Count - 1; i >= 0; i--) if (Equals(l[i], d)) { l.RemoveAt(i); return; }
        }
        public void RemoveAllListeners() => Listeners.Clear();
        public int GetPersistentEventCount() => Persistent.Count;
        public string GetPersistentMethodName(int index) => Persistent[index].methodName;
        public Object GetPersistentTarget(int index) => Persistent[index].target;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => Persistent[index].callState = state;
        public UnityEventCallState GetPersistentListenerState(int index) => Persistent[index].callState;
        public static MethodInfo GetValidMethodInfo(object obj, string functionName, Type[] argumentTypes) => obj?.GetType().GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, argumentTypes, null);
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() { }
        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke()
        {
            InvokePersistent();
            foreach (var d in Listeners.ToArray())
            {
                if (d.Target is Object o && o == null) continue;
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var d in Listeners.ToArray())
            {
                if (d.Target is Object o && o == null) continue;
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (var d in Listeners.ToArray())
            {
                if (d.Target is Object o && o == null) continue;
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokePersistent(arg0, arg1, arg2);
            foreach (var d in Listeners.ToArray())
            {
                if (d.Target is Object o && o == null) continue;
                ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokePersistent(arg0, arg1, arg2, arg3);
            foreach (var d in Listeners.ToArray())
            {
                if (d.Target is Object o && o == null) continue;
                ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
            }
        }
    }
}

namespace UnityEngine.StandIn
{
    // For the host: listeners that behave like ones set in the inspector (kept by Instantiate, retargeted to clones).
    public static class Events
    {
        public static void AddPersistentListener(UnityEngine.Events.UnityEventBase ev, UnityEngine.Object target, string methodName)
        {
            ev.Persistent.Add(new UnityEngine.Events.PersistentCall { target = target, methodName = methodName });
        }
        public static void AddPersistentListener(UnityEngine.Events.UnityEventBase ev, Delegate call)
        {
            if (!(call.Target is UnityEngine.Object target)) throw new ArgumentException("A persistent listener needs a method of a UnityEngine.Object.");
            AddPersistentListener(ev, target, call.Method.Name);
        }
    }
}
