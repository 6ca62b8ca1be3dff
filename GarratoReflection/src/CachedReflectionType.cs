using System.Collections.Generic;
using System.Reflection;

namespace Garrato.Reflection {
    /// <summary>
    /// Wraps a Type in a convenient API for dealing with Reflection on that type.
    /// </summary>
    public class CachedReflectionType {
        /// <summary>
        /// The Reflected Type.
        /// </summary>
        private readonly System.Type type;
        /// <summary>
        /// Cache of previously reflected fields on the type.
        /// </summary>
        private readonly Dictionary<string, FieldInfo> fields;
        /// <summary>
        /// Cache of previously reflected methods on the type.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> methods;
        /// <summary>
        /// Cache of previously reflected properties on the type.
        /// </summary>
        private readonly Dictionary<string, PropertyInfo> properties;
        /// <summary>
        /// Binding flags to use for this type.
        /// </summary>
        private BindingFlags BindingFlags {
            get {
                // Instance and static members, public and non-public. FlattenHierarchy adds only
                // public and protected statics of base types, not private ones.
                return BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            }
        }
        /// <summary>
        /// List of all fields.
        /// </summary>
        private FieldInfo[] allFields;
        /// <summary>
        /// List of all methods.
        /// </summary>
        private MethodInfo[] allMethods;
        /// <summary>
        /// List of all properties.
        /// </summary>
        private PropertyInfo[] allProperties;
        /// <summary>
        /// Create a new Cached Reflection Type.
        /// </summary>
        public CachedReflectionType(System.Type type) {
            // A null type is accepted here, and the first lookup then throws.
            this.type = type;
            this.fields = new Dictionary<string, FieldInfo>();
            this.methods = new Dictionary<string, MethodInfo>();
            this.properties = new Dictionary<string, PropertyInfo>();
            this.allFields = null;
        }
        /// <summary>
        /// Returns all the fields.
        /// </summary>
        public FieldInfo[] GetFields() {
            // Filled on first call and kept. Every later call returns this same array instance, so
            // a caller that writes into it changes what all later callers see.
            if (this.allFields == null) {
                // Order of the returned members is not guaranteed by reflection, so callers should
                // not rely on it.
                this.allFields = this.type.GetFields(BindingFlags);
            }
            return this.allFields;
        }
        /// <summary>
        /// Returns all the methods.
        /// </summary>
        public MethodInfo[] GetMethods() {
            if (this.allMethods == null) {
                this.allMethods = this.type.GetMethods(BindingFlags);
            }
            return this.allMethods;
        }
        /// <summary>
        /// Returns all the properties.
        /// </summary>
        public PropertyInfo[] GetProperties() {
            if (this.allProperties == null) {
                this.allProperties = this.type.GetProperties(BindingFlags);
            }
            return this.allProperties;
        }
        /// <summary>
        /// Gets a specific field.
        /// </summary>
        public FieldInfo GetField(string field) {
            // Lookup is by exact, case-sensitive name, since neither the dictionary nor the flags
            // ignore case.
            FieldInfo fieldInfo;
            if (this.fields.TryGetValue(field, out fieldInfo)) {
                return fieldInfo;
            }
            // GetField returns null when nothing matches. That null is stored too, so a missing
            // name is answered from the cache on every later call.
            fieldInfo = this.type.GetField(field, BindingFlags);
            // A null name throws ArgumentNullException from the dictionary before anything is
            // stored.
            this.fields.Add(field, fieldInfo);
            return fieldInfo;
        }
        /// <summary>
        /// Gets a specific method.
        /// </summary>
        public MethodInfo GetMethod(string method) {
            MethodInfo methodInfo;
            if (this.methods.TryGetValue(method, out methodInfo)) {
                return methodInfo;
            }
            // A missing method is cached as null, just as with fields.
            try {
                methodInfo = this.type.GetMethod(method, BindingFlags);
            } catch (AmbiguousMatchException) {
                // Several overloads share this name; the first one reflection lists is used.
                methodInfo = null;
                foreach (MethodInfo candidate in this.GetMethods()) {
                    if (candidate.Name == method) {
                        methodInfo = candidate;
                        break;
                    }
                }
            }
            this.methods.Add(method, methodInfo);
            return methodInfo;
        }
        /// <summary>
        /// Gets a specific property.
        /// </summary>
        public PropertyInfo GetProperty(string property) {
            PropertyInfo propertyInfo;
            if (this.properties.TryGetValue(property, out propertyInfo)) {
                return propertyInfo;
            }
            // A missing property is cached as null, so repeated misses cost one dictionary lookup.
            propertyInfo = this.type.GetProperty(property, BindingFlags);
            this.properties.Add(property, propertyInfo);
            return propertyInfo;
        }
    }
}
