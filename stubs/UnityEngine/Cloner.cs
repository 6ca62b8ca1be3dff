// Stand-in for Unity's Instantiate: clones a GameObject hierarchy with its components, or any other Object, copying fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = CloneObject(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Lifecycle.BeginDefer();
            GameObject root;
            try
            {
                root = CloneHierarchy(srcGo, map);
                root.name = srcGo.name + "(Clone)";
                var src = srcGo.m_Transform;
                var t = root.m_Transform;
                foreach (var kv in new List<KeyValuePair<object, object>>(map))
                    if (kv.Key is Component sc && !(kv.Key is Transform)) CopyFields(sc, (Component)kv.Value, map);
                foreach (var kv in new List<KeyValuePair<object, object>>(map))
                    if (kv.Key is Transform st) CopyFields(st, (Transform)kv.Value, map);
                if (position.HasValue)
                {
                    if (parent != null) t.SetParent(parent, false);
                    t.SetPositionAndRotation(position.Value, rotation ?? CoreMath.Identity);
                }
                else if (parent != null)
                {
                    if (worldSpace)
                    {
                        // Keep the original's world placement.
                        t.SetParent(parent, false);
                        t.SetPositionAndRotation(src.position, src.rotation);
                    }
                    else t.SetParent(parent, false);
                }
            }
            finally { Lifecycle.EndDefer(); }
            return original is Component oc ? (Object)map[oc] : root;
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.m_Transform.GetType(), null, true);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            var st = src.m_Transform;
            var t = go.m_Transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)New(c.GetType());
                nc.m_GameObject = go;
                nc.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                go.m_Components.Add(nc);
                map[c] = nc;
                Lifecycle.ComponentAdded(nc);
            }
            foreach (var child in st.m_Children)
            {
                if (child.m_Destroyed) continue;
                var cg = CloneHierarchy(child.gameObject, map);
                SceneRegistry.RemoveRoot(cg);
                cg.m_Transform.m_Parent = t;
                t.m_Children.Add(cg.m_Transform);
                cg.m_Scene = go.m_Scene;
            }
            return go;
        }

        // A new instance, through the parameterless constructor when there is one (so field initializers run).
        static object New(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            var o = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            if (o is Object uo) uo.AssignNewInstanceID();
            if (o is GameObject || o is Transform) throw new InvalidOperationException("cannot create " + t);
            return o;
        }

        public static Object CloneObject(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)New(original.GetType());
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                CopyFields(original, copy, map);
                Lifecycle.ScriptableObjectCreated((ScriptableObject)copy);
            }
            else
            {
                copy = (Object)New(original.GetType());
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                CopyFields(original, copy, map);
            }
            return copy;
        }

        // Copies the fields declared below the engine's base classes. The game's own fields are copied the
        // way Unity serializes them (public or [SerializeField], not [NonSerialized]); engine stand-ins' fields are all copied.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            // Unity serializes the original and deserializes the copy, with the callbacks around it.
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == s_EngineAssembly;
                foreach (var f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    if (engine ? f.IsDefined(typeof(NonSerializedAttribute), false) : !IsSerialized(f)) continue;
                    // Unity does not serialize delegates: the copy keeps its own (usually empty) value.
                    if (!engine && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, engine, 0));
                }
            }
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            if (dst is ICloneTarget ct && !(dst is ScriptableObject)) ct.OnCloned((Object)src);
        }

        // Unity's serializer never leaves a serialized field of a game script null: a string becomes "", a list
        // or array an empty one, and a [Serializable] class a new instance (nested up to a depth limit).
        internal static void FillSerializedDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > 7) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = obj.GetType(); t != null && t != typeof(object) && t.Assembly != s_EngineAssembly; t = t.BaseType)
            {
                foreach (var f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || !IsSerialized(f) || f.IsDefined(typeof(SerializeReference), false)) continue;
                    var type = f.FieldType;
                    var value = f.GetValue(obj);
                    if (value == null)
                    {
                        if (type == typeof(string)) value = "";
                        else if (type.IsArray && type.GetArrayRank() == 1) value = Array.CreateInstance(type.GetElementType(), 0);
                        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                        // Serialized UnityEvents, and the engine classes Unity serializes by value, are never null either.
                        else if (IsSerializableClass(type) || (typeof(Events.UnityEventBase).IsAssignableFrom(type) && !type.IsAbstract) || IsEngineValueClass(type))
                        {
                            try { value = Activator.CreateInstance(type, true); } catch (Exception) { continue; }
                        }
                        else continue;
                        f.SetValue(obj, value);
                    }
                    if (IsSerializableClass(value.GetType())) FillSerializedDefaults(value, depth + 1);
                }
            }
        }

        // Engine classes that Unity serializes inline in the owning object (not as references to assets).
        static bool IsEngineValueClass(Type type) =>
            type == typeof(Gradient) || type == typeof(AnimationCurve) || type == typeof(GUIStyle) || type == typeof(RectOffset);

        static bool IsSerializableClass(Type type) =>
            type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray && !typeof(Object).IsAssignableFrom(type)
            && !typeof(Delegate).IsAssignableFrom(type) && (type.Assembly != s_EngineAssembly || IsLibraryScript(type)) && type.IsDefined(typeof(SerializableAttribute), false)
            && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        // Scripts of the outside libraries (Standard Assets' MouseLook...) live with the engine stand-ins but are serialized like game scripts.
        static bool IsLibraryScript(Type type) => type.Namespace == null || !(type.Namespace.StartsWith("UnityEngine") || type.Namespace.StartsWith("Unity."));

        internal static bool IsSerialized(FieldInfo f)
        {
            // Odin serializes [OdinSerialize] fields even when Unity's serializer skips them.
            foreach (var a in f.GetCustomAttributes(true))
            {
                if (a.GetType().Name == "OdinSerializeAttribute") return true;
            }
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (f.IsPublic) return true;
            foreach (var a in f.GetCustomAttributes(true))
            {
                var n = a.GetType().Name;
                if (n == "SerializeField" || n == "SerializeReference") return true;
            }
            return false;
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool engine, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var type = v.GetType();
            // Beyond depth 16 the original value itself is placed in the copy and is shared.
            // Unity's serializer stops copying nested data at a depth limit of 10.
            if (type.IsPrimitive || type.IsEnum || v is string || depth > 16) return v;
            // The map keeps shared references shared in the copy. Unity's serializer copies each
            // plain [Serializable] class field on its own unless it is marked
            // [SerializeReference], so two fields pointing at one instance end up as two instances
            // there.
            if (map.TryGetValue(v, out var seen)) return seen;
            if (type.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, engine, depth + 1), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)v;
                var nl = (IList)Activator.CreateInstance(type, l.Count);
                map[v] = nl;
                foreach (var x in l) nl.Add(CopyValue(x, map, engine, depth + 1));
                return nl;
            }
            // Dictionaries with a public parameterless constructor are copied entry by entry here.
            // Unity's serializer does not serialize dictionaries, so such a field is not carried
            // over by Instantiate in Unity.
            if (v is IDictionary dict && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(type);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[CopyValue(e.Key, map, engine, depth + 1)] = CopyValue(e.Value, map, engine, depth + 1);
                return nd;
            }
            if (type.IsValueType)
            {
                if (!type.IsDefined(typeof(SerializableAttribute), false)) return v;
                object boxed = v;
                CopyPlainFields(v, boxed, map, engine, depth);
                return boxed;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                && !(v is IDictionary) && type.Namespace != "System" && !(type.Namespace ?? "").StartsWith("System."))
            {
                var n = Activator.CreateInstance(type, true);
                map[v] = n;
                (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyPlainFields(v, n, map, engine, depth);
                (n as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                return n;
            }
            // Any other reference value, such as an instance of a class without [Serializable], is
            // handed over as the same object, so original and clone share it. For a game script's
            // field Unity does not serialize such a type, and the clone keeps its own initial
            // value.
            return v;
        }

        static void CopyPlainFields(object src, object dst, Dictionary<object, object> map, bool engine, int depth)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = src.GetType(); t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool eng = t.Assembly == s_EngineAssembly;
                foreach (var f in t.GetFields(flags))
                {
                    if (f.IsLiteral) continue;
                    if (eng ? f.IsDefined(typeof(NonSerializedAttribute), false) : !IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, eng, depth + 1));
                }
            }
        }
    }

    // Engine stand-in objects that need to fix themselves up after Instantiate copied their fields.
    internal interface ICloneTarget
    {
        void OnCloned(Object original);
    }
}
