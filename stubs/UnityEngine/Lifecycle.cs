// Stand-in for Unity's player loop internals: object registry, script callbacks found by reflection, activation, destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The message methods of one script type, found by name (private ones and those of base classes included).
    internal sealed class ScriptMethods
    {
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationPause, OnApplicationFocus, OnValidate, Reset;
        public int Order;
        static readonly Dictionary<Type, ScriptMethods> s_Cache = new Dictionary<Type, ScriptMethods>();

        public static ScriptMethods Get(Type t)
        {
            if (s_Cache.TryGetValue(t, out var m)) return m;
            // OnValidate and Reset are never looked up here, so they stay null and this stub never
            // calls them; Unity calls both in the Editor, OnValidate when a script loads or an
            // inspector value changes, and Reset when a component is first added or reset.
            m = new ScriptMethods
            {
                Awake = FindMethod(t, "Awake", 0), OnEnable = FindMethod(t, "OnEnable", 0), Start = FindMethod(t, "Start", 0),
                Update = FindMethod(t, "Update", 0), LateUpdate = FindMethod(t, "LateUpdate", 0), FixedUpdate = FindMethod(t, "FixedUpdate", 0),
                OnDisable = FindMethod(t, "OnDisable", 0), OnDestroy = FindMethod(t, "OnDestroy", 0), OnApplicationQuit = FindMethod(t, "OnApplicationQuit", 0),
                OnApplicationPause = FindMethod(t, "OnApplicationPause", 1), OnApplicationFocus = FindMethod(t, "OnApplicationFocus", 1),
            };
            var attrs = t.GetCustomAttributes(typeof(DefaultExecutionOrder), true);
            var order = attrs.Length > 0 ? (DefaultExecutionOrder)attrs[0] : null;
            m.Order = order != null ? order.order : 0;
            s_Cache[t] = m;
            return m;
        }

        // Finds an instance method by name with the given number of parameters, walking up the base types
        // (stopping at the engine's own base classes) so that private methods of base scripts are found.
        public static MethodInfo FindMethod(Type t, string name, int paramCount)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(Behaviour) && x != typeof(Component) && x != typeof(ScriptableObject) && x != typeof(Object); x = x.BaseType)
                foreach (var mi in x.GetMethods(flags))
                    if (mi.Name == name && mi.GetParameters().Length == paramCount && !mi.IsGenericMethodDefinition) return mi;
            return null;
        }

        static Dictionary<string, Type> s_TypesByName;
        public static Type FindTypeByName(string name)
        {
            if (s_TypesByName == null)
            {
                s_TypesByName = new Dictionary<string, Type>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    foreach (var t in types)
                    {
                        if (!typeof(Object).IsAssignableFrom(t)) continue;
                        if (!s_TypesByName.ContainsKey(t.Name)) s_TypesByName[t.Name] = t;
                        if (t.FullName != null) s_TypesByName[t.FullName] = t;
                    }
                }
            }
            s_TypesByName.TryGetValue(name, out var r);
            return r;
        }
    }

    internal static class Lifecycle
    {
        // All live GameObjects in creation order, and all live ScriptableObjects.
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<ScriptableObject> s_Assets = new List<ScriptableObject>();
        // Components that have received OnEnable and wait for Start; components in the update lists.
        static readonly List<Component> s_PendingStart = new List<Component>();
        static readonly List<Component> s_Running = new List<Component>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> s_DelayedDestroy = new List<KeyValuePair<float, Object>>();
        // While a scene is being built, activation waits until the build is done (so fields set after AddComponent are seen by Awake).
        internal static int s_DeferDepth;
        static readonly List<Component> s_Deferred = new List<Component>();

        public static void RegisterGameObject(GameObject go) => s_GameObjects.Add(go);
        public static void RegisterAsset(ScriptableObject so) => s_Assets.Add(so);
        public static IEnumerable<GameObject> AllGameObjects() => s_GameObjects.Where(g => !g.m_Destroyed && !IsAsset(g)).ToList();
        static bool IsAsset(GameObject go) => go.m_Scene != null && go.m_Scene.isAssets;

        public static List<Object> FindAll(Type type, bool includeInactive)
        {
            var r = new List<Object>();
            if (type == typeof(GameObject) || type == typeof(Object))
                foreach (var go in s_GameObjects) if (!go.m_Destroyed && !IsAsset(go) && (includeInactive || go.activeInHierarchy)) r.Add(go);
            if (type != typeof(GameObject))
            {
                foreach (var go in s_GameObjects)
                {
                    if (go.m_Destroyed || IsAsset(go) || (!includeInactive && !go.activeInHierarchy)) continue;
                    foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) r.Add(c);
                }
                foreach (var so in s_Assets) if (!so.m_Destroyed && type.IsInstanceOfType(so)) r.Add(so);
            }
            return r;
        }

        static void Call(MethodInfo m, object target)
        {
            if (m == null) return;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
        }

        // --- activation
        public static void ComponentAdded(Component c)
        {
            if (s_DeferDepth > 0) { s_Deferred.Add(c); return; }
            if (c.m_GameObject.activeInHierarchy) Activate(c);
        }

        public static void BeginDefer() => s_DeferDepth++;
        public static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            var list = s_Deferred.ToList();
            s_Deferred.Clear();
            foreach (var c in list) if (!c.m_Destroyed && c.m_GameObject != null && c.m_GameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            var m = ScriptMethods.Get(c.GetType());
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(m.Awake, c);
                if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
            }
            if (c.IsEnabledForLoop && !c.m_EnabledCalled) Enable(c, m);
        }

        static void Enable(Component c, ScriptMethods m)
        {
            c.m_EnabledCalled = true;
            if (!c.m_Started) { if (!s_PendingStart.Contains(c)) s_PendingStart.Add(c); }
            else AddRunning(c);
            Call(m.OnEnable, c);
        }

        static void Disable(Component c)
        {
            if (!c.m_EnabledCalled) return;
            c.m_EnabledCalled = false;
            s_Running.Remove(c);
            s_PendingStart.Remove(c);
            Call(ScriptMethods.Get(c.GetType()).OnDisable, c);
        }

        static void AddRunning(Component c)
        {
            int order = ScriptMethods.Get(c.GetType()).Order;
            int i = s_Running.Count;
            while (i > 0 && ScriptMethods.Get(s_Running[i - 1].GetType()).Order > order) i--;
            s_Running.Insert(i, c);
        }

        public static void EnabledChanged(Behaviour b)
        {
            if (b.m_GameObject == null || !b.m_Awoken || !b.m_GameObject.activeInHierarchy || b.m_Destroyed) return;
            if (b.m_Enabled && !b.m_EnabledCalled) Enable(b, ScriptMethods.Get(b.GetType()));
            else if (!b.m_Enabled && b.m_EnabledCalled) Disable(b);
        }

        // Runs a change that may switch objects active or inactive (SetActive, SetParent), then sends the callbacks.
        public static void ChangeActive(GameObject go, Action change)
        {
            var before = new List<KeyValuePair<GameObject, bool>>();
            foreach (var d in go.Descendants(true)) before.Add(new KeyValuePair<GameObject, bool>(d, d.activeInHierarchy));
            change();
            foreach (var kv in before)
            {
                var d = kv.Key;
                if (d.m_Destroyed) continue;
                bool now = d.activeInHierarchy;
                if (now == kv.Value) continue;
                if (now)
                {
                    if (s_DeferDepth > 0) { s_Deferred.AddRange(d.m_Components); continue; }
                    foreach (var c in d.m_Components.ToList()) if (!c.m_Destroyed && d.activeInHierarchy) Activate(c);
                }
                else
                {
                    foreach (var c in d.m_Components.ToList())
                    {
                        Disable(c);
                        if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); }
                    }
                }
            }
        }

        public static void ScriptableObjectCreated(ScriptableObject so)
        {
            var m = ScriptMethods.Get(so.GetType());
            Call(m.Awake, so);
            so.m_EnabledCalled = true;
            Call(m.OnEnable, so);
        }

        // --- destruction
        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (t > 0f) { s_DelayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj)); return; }
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        public static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform tr: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    var m = ScriptMethods.Get(so.GetType());
                    if (so.m_EnabledCalled) { so.m_EnabledCalled = false; Call(m.OnDisable, so); }
                    Call(m.OnDestroy, so);
                    so.m_Destroyed = true;
                    s_Assets.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    StandIn.Assets.Forget(obj);
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            Disable(c);
            if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invoker.Cancel(mb, null); }
            if (c.m_Awoken) Call(ScriptMethods.Get(c.GetType()).OnDestroy, c);
            c.m_Destroyed = true;
            s_PendingStart.Remove(c);
            s_Running.Remove(c);
            c.m_GameObject?.m_Components.Remove(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = go.Descendants(true).ToList();
            foreach (var d in all) foreach (var c in d.m_Components.ToList()) Disable(c);
            foreach (var d in all)
                foreach (var c in d.m_Components.ToList())
                {
                    if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invoker.Cancel(mb, null); }
                    if (c.m_Awoken && !c.m_Destroyed) { c.m_Awoken = false; Call(ScriptMethods.Get(c.GetType()).OnDestroy, c); }
                }
            var t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else SceneRegistry.RemoveRoot(go);
            foreach (var d in all)
            {
                foreach (var c in d.m_Components) { c.m_Destroyed = true; s_PendingStart.Remove(c); s_Running.Remove(c); }
                d.m_Destroyed = true;
                s_GameObjects.Remove(d);
            }
        }

        public static void FlushDestroyQueue()
        {
            for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
                if (s_DelayedDestroy[i].Key <= Time.time) { Destroy(s_DelayedDestroy[i].Value, 0f); s_DelayedDestroy.RemoveAt(i); }
            while (s_DestroyQueue.Count > 0)
            {
                var list = s_DestroyQueue.ToList();
                s_DestroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        // --- frame phases
        public static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                var list = s_PendingStart.ToList();
                s_PendingStart.Clear();
                list.Sort((a, b) => ScriptMethods.Get(a.GetType()).Order.CompareTo(ScriptMethods.Get(b.GetType()).Order));
                foreach (var c in list)
                {
                    if (c.m_Destroyed || c.m_Started || !c.m_EnabledCalled) continue;
                    c.m_Started = true;
                    AddRunning(c);
                    var m = ScriptMethods.Get(c.GetType()).Start;
                    if (m == null) continue;
                    try
                    {
                        var r = m.Invoke(c, null);
                        if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb) Coroutines.Start(mb, e);
                    }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
                }
            }
        }

        public static void RunUpdate(int phase)
        {
            foreach (var c in s_Running.ToList())
            {
                if (c.m_Destroyed || !c.m_EnabledCalled) continue;
                var m = ScriptMethods.Get(c.GetType());
                Call(phase == 0 ? m.FixedUpdate : phase == 1 ? m.Update : m.LateUpdate, c);
            }
        }

        public static void SendApplicationMessage(string name, object arg)
        {
            foreach (var c in s_Running.Concat(s_PendingStart).ToList())
            {
                if (c.m_Destroyed) continue;
                var m = ScriptMethods.Get(c.GetType());
                var mi = name == "OnApplicationQuit" ? m.OnApplicationQuit : name == "OnApplicationPause" ? m.OnApplicationPause : m.OnApplicationFocus;
                if (mi == null) continue;
                try { mi.Invoke(c, arg == null ? null : new[] { arg }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            }
        }

        // Destroys every object except the assets registered for Resources (StandIn.Assets).
        public static void Reset()
        {
            var keep = new HashSet<Object>(StandIn.Assets.All());
            foreach (var go in s_GameObjects.ToList())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !keep.Contains(go)) DestroyNow(go);
            foreach (var so in s_Assets.ToList()) if (!keep.Contains(so)) DestroyNow(so);
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Assets.RemoveAll(a => a.m_Destroyed);
            s_PendingStart.Clear();
            s_Running.Clear();
            s_DestroyQueue.Clear();
            s_DelayedDestroy.Clear();
            s_Deferred.Clear();
            s_DeferDepth = 0;
        }
    }

    internal static class Messages
    {
        public static bool Send(GameObject go, string method, object value)
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in go.m_Components.ToList())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                var mi = ScriptMethods.FindMethod(c.GetType(), method, 1) ;
                object[] args = new[] { value };
                if (mi == null || (value != null && !mi.GetParameters()[0].ParameterType.IsInstanceOfType(value))) { mi = ScriptMethods.FindMethod(c.GetType(), method, 0); args = null; }
                if (mi == null) continue;
                any = true;
                try { mi.Invoke(c, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            }
            return any;
        }
    }
}
