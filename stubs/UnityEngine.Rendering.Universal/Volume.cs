// Stand-in for Unity's SRP volume framework (UnityEngine.Rendering): Volume, VolumeProfile, VolumeComponent, VolumeParameter and its kinds.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class VolumeComponentMenu : Attribute
    {
        public readonly string menu;
        public VolumeComponentMenu(string menu) { this.menu = menu; }
    }

    /// <summary>Implemented by post-process volume components.</summary>
    public interface IPostProcessComponent
    {
        bool IsActive();
        bool IsTileCompatible();
    }

    /// <summary>One overridable setting of a VolumeComponent.</summary>
    public abstract class VolumeParameter
    {
        public const string k_DebuggerDisplay = "{m_Value} ({m_OverrideState})";
        [SerializeField] protected bool m_OverrideState;

        public virtual bool overrideState { get { return m_OverrideState; } set { m_OverrideState = value; } }

        public T GetValue<T>() { return ((VolumeParameter<T>)this).value; }
        public abstract void SetValue(VolumeParameter parameter);
        public abstract object GetValueObject();
        public virtual object Clone() { return MemberwiseClone(); }
        protected internal virtual void OnEnable() { }
        protected internal virtual void OnDisable() { }
        public virtual void Release() { }
    }

    /// <summary>A typed volume setting: value plus whether this volume overrides it.</summary>
    [Serializable]
    public class VolumeParameter<T> : VolumeParameter, IEquatable<VolumeParameter<T>>
    {
        [SerializeField] protected T m_Value;

        public virtual T value { get { return m_Value; } set { m_Value = value; } }

        public VolumeParameter() : this(default(T), false) { }
        protected VolumeParameter(T value, bool overrideState) { m_Value = value; this.overrideState = overrideState; }

        public void Override(T x) { overrideState = true; value = x; }
        public override void SetValue(VolumeParameter parameter) { m_Value = ((VolumeParameter<T>)parameter).m_Value; }
        public override object GetValueObject() { return m_Value; }

        public override string ToString() { return string.Format("{0} ({1})", value, overrideState); }
        public bool Equals(VolumeParameter<T> other)
        {
            if (ReferenceEquals(null, other)) return false;
            return EqualityComparer<T>.Default.Equals(m_Value, other.m_Value);
        }
        public override bool Equals(object obj) { return obj is VolumeParameter<T> p && Equals(p); }
        public override int GetHashCode() { return m_Value == null ? 0 : m_Value.GetHashCode(); }
        public static explicit operator T(VolumeParameter<T> prop) { return prop.m_Value; }
    }

    [Serializable] public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }

    [Serializable]
    public class IntParameter : VolumeParameter<int>
    {
        public IntParameter(int value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class ClampedIntParameter : IntParameter
    {
        public int min, max;
        public ClampedIntParameter(int value, int min, int max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override int value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, min, max); } }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get { return m_Value; } set { m_Value = Mathf.Max(value, min); } }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, min, max); } }
    }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        public bool hdr;
        public bool showAlpha = true;
        public bool showEyeDropper = true;
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
        public ColorParameter(Color value, bool hdr, bool showAlpha, bool showEyeDropper, bool overrideState = false) : base(value, overrideState)
        {
            this.hdr = hdr; this.showAlpha = showAlpha; this.showEyeDropper = showEyeDropper;
        }
    }

    [Serializable]
    public class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable] public class TextureParameter : VolumeParameter<Texture> { public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState) { } }

    /// <summary>
    /// A group of volume settings (an effect). Its parameters are its VolumeParameter fields, found by
    /// reflection in declaration order.
    /// </summary>
    [Serializable]
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
        public string displayName { get; protected set; } = "";

        ReadOnlyCollection<VolumeParameter> m_Parameters;

        public ReadOnlyCollection<VolumeParameter> parameters
        {
            get
            {
                if (m_Parameters == null) m_Parameters = new ReadOnlyCollection<VolumeParameter>(FindParameters(this));
                return m_Parameters;
            }
        }

        internal static List<VolumeParameter> FindParameters(object o)
        {
            var list = new List<VolumeParameter>();
            if (o == null) return list;
            var fields = o.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).OrderBy(f => f.MetadataToken);
            foreach (var field in fields)
            {
                if (field.FieldType.IsSubclassOf(typeof(VolumeParameter)))
                {
                    var p = (VolumeParameter)field.GetValue(o);
                    if (p != null) list.Add(p);
                }
                else if (!field.FieldType.IsArray && field.FieldType.IsClass && field.FieldType.Namespace != null && !field.FieldType.Namespace.StartsWith("System") && field.FieldType.GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0 && !typeof(Object).IsAssignableFrom(field.FieldType))
                {
                    list.AddRange(FindParameters(field.GetValue(o)));
                }
            }
            return list;
        }

        protected virtual void OnEnable() { m_Parameters = null; foreach (var p in parameters) p.OnEnable(); }
        protected virtual void OnDisable() { foreach (var p in parameters) p.OnDisable(); }

        public void SetAllOverridesTo(bool state) { foreach (var p in parameters) p.overrideState = state; }

        /// <summary>A new component of the same type with copies of this one's parameter values and override flags.</summary>
        internal VolumeComponent CloneComponent()
        {
            var copy = (VolumeComponent)CreateInstance(GetType());
            copy.name = name;
            copy.active = active;
            copy.displayName = displayName;
            int count = Math.Min(parameters.Count, copy.parameters.Count);
            for (int i = 0; i < count; i++)
            {
                copy.parameters[i].SetValue(parameters[i]);
                copy.parameters[i].overrideState = parameters[i].overrideState;
            }
            return copy;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (var p in parameters) hash = hash * 23 + p.GetHashCode();
            return hash;
        }

        public void Release() { foreach (var p in parameters) p.Release(); }
    }

    /// <summary>A list of volume components (effects); TryGet finds one by exact type.</summary>
    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        [NonSerialized] public bool isDirty = true;

        public void Reset() { isDirty = true; }

        public T Add<T>(bool overrides = false) where T : VolumeComponent { return (T)Add(typeof(T), overrides); }

        public VolumeComponent Add(Type type, bool overrides = false)
        {
            if (Has(type)) throw new InvalidOperationException("Component already exists in the volume");
            var component = (VolumeComponent)CreateInstance(type);
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            isDirty = true;
            return component;
        }

        public void Remove<T>() where T : VolumeComponent { Remove(typeof(T)); }

        public void Remove(Type type)
        {
            int idx = components.FindIndex(c => c != null && c.GetType() == type);
            if (idx >= 0) { components.RemoveAt(idx); isDirty = true; }
        }

        public bool Has<T>() where T : VolumeComponent { return Has(typeof(T)); }
        public bool Has(Type type) { return components.Exists(c => c != null && c.GetType() == type); }
        public bool HasSubclassOf(Type type) { return components.Exists(c => c != null && c.GetType().IsSubclassOf(type)); }

        public bool TryGet<T>(out T component) where T : VolumeComponent { return TryGet(typeof(T), out component); }

        public bool TryGet<T>(Type type, out T component) where T : VolumeComponent
        {
            component = null;
            foreach (var c in components)
            {
                if (c != null && c.GetType() == type) { component = (T)c; return true; }
            }
            return false;
        }

        public bool TryGetSubclassOf<T>(Type type, out T component) where T : VolumeComponent
        {
            component = null;
            foreach (var c in components)
            {
                if (c != null && c.GetType().IsSubclassOf(type)) { component = (T)c; return true; }
            }
            return false;
        }

        public bool TryGetAllSubclassOf<T>(Type type, List<T> result) where T : VolumeComponent
        {
            int count = result.Count;
            foreach (var c in components) if (c != null && c.GetType().IsSubclassOf(type)) result.Add((T)c);
            return count != result.Count;
        }

        /// <summary>A deep copy: new components with the same parameter values.</summary>
        internal VolumeProfile CloneProfile()
        {
            var copy = CreateInstance<VolumeProfile>();
            copy.name = name;
            foreach (var c in components) if (c != null) copy.components.Add(c.CloneComponent());
            return copy;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (var c in components) hash = hash * 23 + (c != null ? c.GetHashCode() : 0);
            return hash;
        }
    }

    /// <summary>
    /// Applies a profile globally or inside its colliders. Reading profile makes (once) a private copy of
    /// sharedProfile, as in Unity; sharedProfile edits affect every volume using that asset.
    /// </summary>
    [ExecuteAlways]
    public class Volume : MonoBehaviour
    {
        /// <summary>
        /// Unlike Unity, whose Volume registers itself with VolumeManager when enabled so that its
        /// profile is blended by priority, weight and blendDistance, this stub has no enable or
        /// disable hooks. These fields are only stored, and no volume settings are ever blended or
        /// applied.
        /// </summary>
        public bool isGlobal = true;
        public float priority;
        public float blendDistance;
        public float weight = 1f;
        public VolumeProfile sharedProfile;

        VolumeProfile m_InternalProfile;

        public VolumeProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = sharedProfile != null ? sharedProfile.CloneProfile() : ScriptableObject.CreateInstance<VolumeProfile>();
                }
                return m_InternalProfile;
            }
            set { m_InternalProfile = value; }
        }

        public bool HasInstantiatedProfile() { return m_InternalProfile != null; }
    }
}
