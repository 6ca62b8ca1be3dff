using System;
using System.Collections.Generic;
using System.Reflection;

namespace Garrato.Reflection {
    /// <summary>
    /// Performs cached reflection to improve speed.
    /// </summary>
    public static class ReflectionCache {
        /// <summary>
        /// A cache of previously reflected types, keyed by the original Type.
        /// </summary>
        private static Dictionary<System.Type, CachedReflectionType> cache;
        private static readonly object cacheLock = new object();
        /// <summary>
        /// Gets the fields from the given type.
        /// </summary>
        public static FieldInfo[] GetFields(System.Type type) {
            return GetReflectedType(type).GetFields();
        }
        /// <summary>
        /// Gets the methods from the given type.
        /// </summary>
        public static MethodInfo[] GetMethods(System.Type type) {
            return GetReflectedType(type).GetMethods();
        }
        /// <summary>
        /// Gets a certain field from a type.
        /// </summary>
        public static FieldInfo GetField(System.Type type, string field) {
            return GetReflectedType(type).GetField(field);
        }
        /// <summary>
        /// Gets the value of a field, but returns null instead of throwing an exception if the type or field is not found.
        /// </summary>
        public static object TryGetFieldValue(string field, object target) {
            // A null target throws at GetType. A null result means either no such field or a field
            // whose value is null; the two cannot be told apart.
            return GetReflectedType(target.GetType())?.GetField(field)?.GetValue(target);
        }
        /// <summary>
        /// Gets the value of a field.
        /// </summary>
        public static object GetFieldValue(string field, object target) {
            // Keyed by the runtime type of the target, so a base type and each derived type get
            // separate cache entries.
            CachedReflectionType reflectionType = GetReflectedType(target.GetType());
            if (reflectionType == null) throw new Exception($"Cannot find Reflected Type {target}");
            FieldInfo fieldInfo = reflectionType.GetField(field);
            if (fieldInfo == null) throw new Exception($"Cannot find Reflected Field {field} in {reflectionType}");
            return fieldInfo.GetValue(target);
        }
        /// <summary>
        /// Sets the value of a field.
        /// </summary>
        public static void SetFieldValue(string field, object target, object value) {
            CachedReflectionType reflectionType = GetReflectedType(target.GetType());
            if (reflectionType == null) throw new Exception($"Cannot find Reflected Type {target}");
            FieldInfo fieldInfo = reflectionType.GetField(field);
            if (fieldInfo == null) throw new Exception($"Cannot find Reflected Field {field} in {reflectionType}");
            // SetValue throws ArgumentException when the value cannot be assigned to the field's
            // type.
            fieldInfo.SetValue(target, value);
        }
        /// <summary>
        /// Gets the requested method from a type.
        /// </summary>
        public static MethodInfo GetMethod(System.Type type, string method) {
            return GetReflectedType(type).GetMethod(method);
        }
        /// <summary>
        /// Invokes the given method on the target with the given parameters.
        /// </summary>
        public static object InvokeMethod(string method, object target, params object[] parameters) {
            // Returns null when no method has this name, and also when the method returns void or
            // null. Parameters must match the method's parameter count and types, or Invoke
            // throws.
            return GetReflectedType(target.GetType()).GetMethod(method)?.Invoke(target, parameters);
        }
        /// <summary>
        /// Gets the requested Property from a type.
        /// </summary>
        public static PropertyInfo GetProperty(System.Type type, string property) {
            return GetReflectedType(type).GetProperty(property);
        }
        /// <summary>
        /// Gets the value of the given property, but returns null instead of throwing an exception if the type or property is not found.
        /// </summary>
        public static object TryGetPropertyValue(string property, object target) {
            // As with fields, a null result covers both a missing property and a null value.
            return GetReflectedType(target.GetType())?.GetProperty(property)?.GetValue(target);
        }
        /// <summary>
        /// Gets the value of the given property.
        /// </summary>
        public static object GetPropertyValue(string property, object target) {
            // A name that is not found makes this line throw NullReferenceException rather than a
            // descriptive exception.
            return GetReflectedType(target.GetType()).GetProperty(property).GetValue(target);
        }
        /// <summary>
        /// Gets the Cached Reflection Type.
        /// </summary>
        private static CachedReflectionType GetReflectedType(System.Type type) {
            // Created on first use, so the static class needs no initializer. Entries are never
            // removed and live for the rest of the program.
            lock (cacheLock) {
                if (cache == null) {
                    cache = new Dictionary<System.Type, CachedReflectionType>();
                }
                CachedReflectionType reflectedType;
                // A null type throws ArgumentNullException here.
                if (cache.TryGetValue(type, out reflectedType)) {
                    return reflectedType;
                }
                // A new wrapper starts empty and reflects each member only when it is first asked for.
                reflectedType = new CachedReflectionType(type);
                cache.Add(type, reflectedType);
                return reflectedType;
            }
        }
    }
}
