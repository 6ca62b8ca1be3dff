// Stand-in for the Domain Reload Helper package: [ClearOnReload]/[ExecuteOnReload]/[ScanClassForReload] and the reset they ask for.
using System;
using System.Reflection;

/// <summary>Resets a static field when play mode starts without a domain reload.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Event)]
public class ClearOnReloadAttribute : Attribute
{
    public readonly object valueToAssign;
    public readonly bool assignNewTypeInstance;

    public ClearOnReloadAttribute()
    {
    }

    public ClearOnReloadAttribute(object valueToAssign)
    {
        this.valueToAssign = valueToAssign;
    }

    public ClearOnReloadAttribute(bool assignNewTypeInstance)
    {
        this.assignNewTypeInstance = assignNewTypeInstance;
    }
}

/// <summary>Runs a static method when play mode starts without a domain reload.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class ExecuteOnReloadAttribute : Attribute
{
}

/// <summary>Marks a class whose statics carry [ClearOnReload] or [ExecuteOnReload].</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ScanClassForReloadAttribute : Attribute
{
}

namespace DomainReloadHelper
{
    /// <summary>
    /// What the editor does on entering play mode: in every [ScanClassForReload] class, static [ClearOnReload]
    /// members go back to default (or the given value, or a new instance) and [ExecuteOnReload] methods run.
    /// </summary>
    public static class DomainReloadHandler
    {
        private const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Reload()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) Reload(assembly);
        }

        public static void Reload(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (Type type in types)
            {
                if (type != null && !type.ContainsGenericParameters && type.IsDefined(typeof(ScanClassForReloadAttribute), false)) ReloadType(type);
            }
        }

        public static void ReloadType(Type type)
        {
            foreach (FieldInfo field in type.GetFields(Statics))
            {
                var attr = field.GetCustomAttribute<ClearOnReloadAttribute>();
                if (attr == null || field.IsLiteral || field.IsInitOnly) continue;
                field.SetValue(null, ValueFor(field.FieldType, attr));
            }
            foreach (PropertyInfo prop in type.GetProperties(Statics))
            {
                var attr = prop.GetCustomAttribute<ClearOnReloadAttribute>();
                if (attr == null || !prop.CanWrite) continue;
                prop.SetValue(null, ValueFor(prop.PropertyType, attr));
            }
            foreach (EventInfo ev in type.GetEvents(Statics))
            {
                if (ev.GetCustomAttribute<ClearOnReloadAttribute>() == null) continue;
                FieldInfo backing = type.GetField(ev.Name, Statics);
                if (backing != null) backing.SetValue(null, null);
            }
            foreach (MethodInfo method in type.GetMethods(Statics))
            {
                if (method.IsDefined(typeof(ExecuteOnReloadAttribute), false) && method.GetParameters().Length == 0) method.Invoke(null, null);
            }
        }

        private static object ValueFor(Type type, ClearOnReloadAttribute attr)
        {
            if (attr.valueToAssign != null) return attr.valueToAssign;
            if (attr.assignNewTypeInstance || type.IsValueType) return Activator.CreateInstance(type);
            return null;
        }
    }
}

namespace DomainReloadHelper.Attributes
{
    // The package's attribute namespace; the attributes themselves are global, as the game uses them unqualified.
    internal static class AttributesNamespace
    {
    }
}
