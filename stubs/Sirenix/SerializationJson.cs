// Stand-in for Odin's serialization rules on top of Newtonsoft.Json: member selection, Unity references, dictionaries, boxed values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Sirenix.Serialization
{
    /// <summary>
    /// Odin's member rules: public fields, [SerializeField] and [OdinSerialize] fields ([NonSerialized] only with
    /// [OdinSerialize]), properties only with [OdinSerialize]. Objects are made without running constructors.
    /// </summary>
    internal sealed class OdinContractResolver : DefaultContractResolver
    {
        public static readonly OdinContractResolver Instance = new OdinContractResolver();

        private OdinContractResolver()
        {
            IgnoreSerializableInterface = true;
            IgnoreSerializableAttribute = true;
            IgnoreIsSpecifiedMembers = true;
            IgnoreShouldSerializeMembers = true;
            SerializeCompilerGeneratedMembers = true;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            if (IsPlainEnumerable(objectType)) return CreateObjectContract(objectType);
            return base.CreateContract(objectType);
        }

        // A class that only enumerates (no Add through a collection interface) is written by its fields, as Odin does.
        private static bool IsPlainEnumerable(Type t)
        {
            if (t.IsInterface || t.IsAbstract || t.IsArray || t == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(t)) return false;
            if (typeof(ICollection).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t)) return false;
            foreach (Type i in t.GetInterfaces())
            {
                if (i.IsGenericType)
                {
                    Type g = i.GetGenericTypeDefinition();
                    if (g == typeof(ICollection<>) || g == typeof(IDictionary<,>)) return false;
                }
            }
            return true;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (objectType.IsValueType) contract.IsReference = false;
            if (!objectType.IsValueType && !objectType.IsAbstract && !objectType.IsInterface && objectType != typeof(object)
                && !typeof(Delegate).IsAssignableFrom(objectType) && !objectType.ContainsGenericParameters)
            {
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
            }

            // Unity's ISerializationCallbackReceiver is honoured like Odin does (looked up by name).
            Type receiver = objectType.GetInterface("UnityEngine.ISerializationCallbackReceiver");
            if (receiver != null)
            {
                MethodInfo before = receiver.GetMethod("OnBeforeSerialize");
                MethodInfo after = receiver.GetMethod("OnAfterDeserialize");
                if (before != null) contract.OnSerializingCallbacks.Add((o, c) => before.Invoke(o, null));
                if (after != null) contract.OnDeserializedCallbacks.Add((o, c) => after.Invoke(o, null));
            }
            return contract;
        }

        protected override JsonArrayContract CreateArrayContract(Type objectType)
        {
            JsonArrayContract contract = base.CreateArrayContract(objectType);
            if (contract.CollectionItemType == typeof(object)) contract.ItemConverter = ObjectSlotConverter.Instance;
            return contract;
        }

        protected override JsonDictionaryContract CreateDictionaryContract(Type objectType)
        {
            JsonDictionaryContract contract = base.CreateDictionaryContract(objectType);
            if (contract.DictionaryValueType == typeof(object)) contract.ItemConverter = ObjectSlotConverter.Instance;
            return contract;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var result = new List<JsonProperty>();
            var names = new HashSet<string>();
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in chain)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (engine ? !IsEngineField(field) : !IsSerializedField(field)) continue;
                    result.Add(MakeProperty(field, field.Name, t, names, memberSerialization));
                }
                foreach (PropertyInfo prop in t.GetProperties(flags))
                {
                    if (!prop.IsDefined(typeof(OdinSerializeAttribute), true) || prop.GetIndexParameters().Length > 0 || !prop.CanRead) continue;
                    if (SkipType(prop.PropertyType)) continue;
                    if (prop.CanWrite)
                    {
                        result.Add(MakeProperty(prop, prop.Name, t, names, memberSerialization));
                    }
                    else
                    {
                        FieldInfo backing = t.GetField("<" + prop.Name + ">k__BackingField", flags);
                        if (backing != null) result.Add(MakeProperty(backing, prop.Name, t, names, memberSerialization));
                    }
                }
            }
            return result;
        }

        private JsonProperty MakeProperty(MemberInfo member, string name, Type declaring, HashSet<string> names, MemberSerialization ms)
        {
            JsonProperty p = CreateProperty(member, ms);
            if (names.Contains(name)) name = declaring.Name + "." + name;
            names.Add(name);
            p.PropertyName = name;
            p.UnderlyingName = member.Name;
            p.Readable = true;
            p.Writable = true;
            p.Ignored = false;
            p.ShouldSerialize = null;
            p.ShouldDeserialize = null;
            p.GetIsSpecified = null;
            p.SetIsSpecified = null;
            p.DefaultValueHandling = DefaultValueHandling.Include;
            p.NullValueHandling = NullValueHandling.Include;
            var field = member as FieldInfo;
            if (field != null && field.IsInitOnly) p.ValueProvider = new ReflectionValueProvider(field);
            if (p.PropertyType == typeof(object)) p.Converter = ObjectSlotConverter.Instance;
            return p;
        }

        // Unity's own value types (LayerMask, AnimationCurve, Bounds...) keep their state in private fields, which Odin
        // writes through its Unity formatters: here every non-[NonSerialized] field of an engine stand-in is written.
        private static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(UnityEngine.Object).Assembly && t.Namespace != null
                && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine.", StringComparison.Ordinal));
        }

        private static bool IsEngineField(FieldInfo field)
        {
            return !field.IsStatic && !field.IsLiteral && !SkipType(field.FieldType) && !field.IsDefined(typeof(NonSerializedAttribute), false);
        }

        private static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsLiteral || SkipType(field.FieldType)) return false;
            bool odin = field.IsDefined(typeof(OdinSerializeAttribute), true);
            if (odin) return true;
            if (field.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (field.IsPublic) return true;
            foreach (object a in field.GetCustomAttributes(true))
            {
                string n = a.GetType().FullName;
                if (n == "UnityEngine.SerializeField" || n == "UnityEngine.SerializeReference") return true;
            }
            return false;
        }

        private static bool SkipType(Type t)
        {
            return typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t == typeof(IntPtr) || t == typeof(UIntPtr) || t.IsByRef
                || typeof(MemberInfo).IsAssignableFrom(t) && t != typeof(Type);
        }
    }

    /// <summary>Keeps Json.NET object ids, and resolves the ids of Unity objects through the external resolvers.</summary>
    internal sealed class OdinReferenceResolver : IReferenceResolver
    {
        private readonly ExternalRefs refs;
        private readonly Dictionary<string, object> byId = new Dictionary<string, object>();
        private readonly Dictionary<object, string> byObject = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        private int next;

        public OdinReferenceResolver(ExternalRefs refs)
        {
            this.refs = refs;
        }

        public void AddReference(object context, string reference, object value)
        {
            byId[reference] = value;
            byObject[value] = reference;
        }

        public string GetReference(object context, object value)
        {
            if (!byObject.TryGetValue(value, out string id))
            {
                id = (++next).ToString(System.Globalization.CultureInfo.InvariantCulture);
                byObject[value] = id;
                byId[id] = value;
            }
            return id;
        }

        public bool IsReferenced(object context, object value)
        {
            return byObject.ContainsKey(value);
        }

        public object ResolveReference(object context, string reference)
        {
            if (byId.TryGetValue(reference, out object value)) return value;
            if (ExternalRefs.IsExternalId(reference) && refs.TryResolve(reference, out value)) return value;
            return null;
        }
    }

    /// <summary>
    /// Unity objects are never written inline: {"$ref": id} with the id from the external resolvers, or null when
    /// none can reference the object. Read back through the same resolvers.
    /// </summary>
    internal sealed class UnityObjectConverter : JsonConverter
    {
        private readonly ExternalRefs refs;

        public UnityObjectConverter(ExternalRefs refs)
        {
            this.refs = refs;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var obj = value as UnityEngine.Object;
            if (obj == null || !refs.TryGetId(obj, out string id))
            {
                writer.WriteNull();
                return;
            }
            // The id is written as a {"$ref": id} object. Odin's JSON writes an external reference
            // as a single string tagged by the kind of resolver, such as "$iref:" followed by an
            // index, so the two layouts differ.
            writer.WriteStartObject();
            writer.WritePropertyName("$ref");
            writer.WriteValue(id);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined) return null;
            string id = null;
            if (reader.TokenType == JsonToken.String)
            {
                id = (string)reader.Value;
            }
            else if (reader.TokenType == JsonToken.StartObject)
            {
                JObject o = JObject.Load(reader);
                id = (string)o["$ref"];
            }
            else
            {
                reader.Skip();
                return null;
            }
            object value;
            if (id == null || !refs.TryResolve(id, out value)) return null;
            return objectType.IsInstanceOfType(value) ? value : null;
        }
    }

    internal static class DictionaryTypes
    {
        public static bool TryGet(Type t, out Type key, out Type value)
        {
            key = value = null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IDictionary<,>))
            {
                Type[] a = t.GetGenericArguments();
                key = a[0];
                value = a[1];
                return true;
            }
            foreach (Type i in t.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    Type[] a = i.GetGenericArguments();
                    key = a[0];
                    value = a[1];
                    return true;
                }
            }
            return false;
        }

        // Keys Json.NET can write as property names and read back.
        public static bool IsSimpleKey(Type k)
        {
            return k == typeof(string) || k.IsPrimitive || k.IsEnum || k == typeof(decimal) || k == typeof(Guid);
        }
    }

    /// <summary>Dictionaries whose keys are not simple are written as arrays of {"Key", "Value"} pairs.</summary>
    internal sealed class PairDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return DictionaryTypes.TryGet(objectType, out Type k, out Type v) && !DictionaryTypes.IsSimpleKey(k);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            DictionaryTypes.TryGet(value.GetType(), out Type kType, out Type vType);
            writer.WriteStartArray();
            foreach (object entry in (IEnumerable)value)
            {
                object k, v;
                if (entry is DictionaryEntry de)
                {
                    k = de.Key;
                    v = de.Value;
                }
                else
                {
                    Type et = entry.GetType();
                    k = et.GetProperty("Key").GetValue(entry);
                    v = et.GetProperty("Value").GetValue(entry);
                }
                writer.WriteStartObject();
                writer.WritePropertyName("Key");
                WriteItem(writer, k, kType, serializer);
                writer.WritePropertyName("Value");
                WriteItem(writer, v, vType, serializer);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        private static void WriteItem(JsonWriter writer, object item, Type declared, JsonSerializer serializer)
        {
            if (declared == typeof(object) && item != null) ObjectSlotConverter.Instance.WriteJson(writer, item, serializer);
            else serializer.Serialize(writer, item, declared);
        }

        private static object ReadItem(JsonReader reader, Type declared, JsonSerializer serializer)
        {
            if (declared == typeof(object)) return ObjectSlotConverter.Instance.ReadJson(reader, declared, null, serializer);
            return serializer.Deserialize(reader, declared);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            DictionaryTypes.TryGet(objectType, out Type kType, out Type vType);
            Type make = objectType.IsInterface || objectType.IsAbstract ? typeof(Dictionary<,>).MakeGenericType(kType, vType) : objectType;
            object dict = Activator.CreateInstance(make, true);
            var plain = dict as IDictionary;
            MethodInfo add = plain == null ? make.GetMethod("Add", new[] { kType, vType }) : null;

            if (reader.TokenType != JsonToken.StartArray) throw new JsonSerializationException("Expected an array of key/value pairs for " + objectType);
            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            {
                if (reader.TokenType != JsonToken.StartObject) throw new JsonSerializationException("Expected a key/value pair for " + objectType);
                object k = null, v = null;
                while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                {
                    string name = (string)reader.Value;
                    reader.Read();
                    if (name == "Key") k = ReadItem(reader, kType, serializer);
                    else if (name == "Value") v = ReadItem(reader, vType, serializer);
                    else reader.Skip();
                }
                if (k == null) continue;
                if (plain != null) plain[k] = v;
                else add.Invoke(dict, new[] { k, v });
            }
            return dict;
        }
    }

    /// <summary>
    /// Members, items and roots declared as object: values whose type JSON alone would lose (boxed primitives, enums,
    /// pair-written dictionaries) are wrapped as {"$box": type, "value": ...}; everything else goes through the serializer.
    /// </summary>
    internal sealed class ObjectSlotConverter : JsonConverter
    {
        public static readonly ObjectSlotConverter Instance = new ObjectSlotConverter();

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(object);
        }

        private static bool NeedsBox(Type t, JsonSerializer serializer)
        {
            if (t == typeof(string) || t == typeof(bool) || t == typeof(long) || t == typeof(double)) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(decimal) || t == typeof(Guid) || t == typeof(DateTime) || t == typeof(TimeSpan)) return true;
            if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return false;
            return t.IsValueType || DictionaryTypes.TryGet(t, out Type k, out Type v) && !DictionaryTypes.IsSimpleKey(k) || t.IsArray;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            Type t = value.GetType();
            if (!NeedsBox(t, serializer))
            {
                serializer.Serialize(writer, value, typeof(object));
                return;
            }
            // Here every boxed value carries its full type name under "$box". Odin's JSON instead
            // records a type in a "$type" entry that pairs a numeric type id with the name, and
            // names later uses of that type by the id alone.
            writer.WriteStartObject();
            writer.WritePropertyName("$box");
            writer.WriteValue(TypeName(t));
            writer.WritePropertyName("value");
            serializer.Serialize(writer, value, t);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                case JsonToken.StartObject:
                    JObject o = JObject.Load(reader);
                    JToken box = o["$box"];
                    if (box != null)
                    {
                        Type t = FindType((string)box);
                        JToken inner = o["value"];
                        if (t == null || inner == null) return null;
                        using (JsonReader r = inner.CreateReader())
                        {
                            return serializer.Deserialize(r, t);
                        }
                    }
                    using (JsonReader r = o.CreateReader())
                    {
                        return serializer.Deserialize(r, typeof(object));
                    }
                case JsonToken.StartArray:
                    return serializer.Deserialize(reader, typeof(object));
                default:
                    return reader.Value;
            }
        }

        private static Type FindType(string name)
        {
            Type t = Type.GetType(name, false);
            if (t != null) return t;
            int comma = name.IndexOf(',');
            string simple = comma < 0 ? name : name.Substring(0, comma).Trim();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(simple, false);
                if (t != null) return t;
            }
            return null;
        }

        private static string TypeName(Type t)
        {
            return t.Assembly == typeof(object).Assembly ? t.FullName : t.FullName + ", " + t.Assembly.GetName().Name;
        }
    }
}
