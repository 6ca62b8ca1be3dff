// Stand-in for Unity's PlayerPrefs (in memory, saved as JSON under persistentDataPath by Save and on Application.Quit) and JsonUtility (Unity's field rules on top of Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Nothing in this stub throws this exception, whereas Unity throws it when a PlayerPrefs write
    /// would exceed the storage limit on platforms that have one, such as the web.
    /// </summary>
    public class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                            s_Values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>() : p.Value.Type == JTokenType.Float ? (object)p.Value.Value<float>() : p.Value.Value<string>();
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs could not be read: " + e.Message); }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        public static void Save()
        {
            var o = new JObject();
            foreach (var kv in Values) o[kv.Key] = JToken.FromObject(kv.Value);
            File.WriteAllText(FilePath, o.ToString());
        }
        // Forgets the in-memory values (the next read loads the saved file again).
        internal static void Reset() { s_Values = null; }
    }

    public static class JsonUtility
    {
        sealed class UnityFieldResolver : DefaultContractResolver
        {
            readonly bool m_Nested;
            public UnityFieldResolver(bool nested) { m_Nested = nested; }
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                var stack = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) stack.Insert(0, t);
                foreach (var t in stack)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Cloner.IsSerialized(f) && !f.IsInitOnly && IsSerializableType(f.FieldType)) list.Add(f);
                return list;
            }

            static bool IsSerializableType(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
                // The element type is checked with the same rule, so jagged arrays and arrays of
                // lists pass here. Unity does not serialize nested container types and skips such
                // fields.
                if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
                // A List of Lists or a List of arrays likewise counts as serializable in this
                // stub, while Unity leaves those fields out.
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
                if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
                if (t.Namespace == "UnityEngine") return true;
                return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition && (t.Namespace == null || !t.Namespace.StartsWith("System"));
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                if (c.DefaultCreator == null && objectType.IsClass && !objectType.IsAbstract)
                    c.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                return c;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // Engine objects inside a plain object are written as {"instanceID": n}, as Unity does.
                if (typeof(Object).IsAssignableFrom(objectType) && m_Nested)
                {
                    var c = CreateObjectContract(objectType);
                    c.Converter = new ObjectRefConverter();
                    return c;
                }
                return base.CreateContract(objectType);
            }
        }

        sealed class ObjectRefConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o != null ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var t = JToken.Load(reader);
                if (t.Type != JTokenType.Object) return null;
                int id = t.Value<int?>("instanceID") ?? 0;
                return id == 0 ? null : Resources.InstanceIDToObject(id);
            }
        }

        static readonly UnityFieldResolver s_Resolver = new UnityFieldResolver(false);
        static readonly UnityFieldResolver s_NestedResolver = new UnityFieldResolver(true);

        static JsonSerializerSettings Settings(bool pretty)
        {
            return new JsonSerializerSettings
            {
                ContractResolver = s_NestedResolver,
                Formatting = pretty ? Formatting.Indented : Formatting.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                FloatFormatHandling = FloatFormatHandling.DefaultValue,
            };
        }

        static JsonSerializer Serializer(bool pretty) => JsonSerializer.Create(Settings(pretty));

        // The top object is written field by field with the plain resolver; objects inside it become references.
        static JObject WriteTop(object obj, JsonSerializer ser)
        {
            if (obj is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            var contract = (JsonObjectContract)s_Resolver.ResolveContract(obj.GetType());
            var jo = new JObject();
            foreach (var p in contract.Properties)
            {
                if (p.Ignored) continue;
                var v = p.ValueProvider.GetValue(obj);
                // A null field is written here as JSON null. Unity's serializer has no null for
                // plain serializable classes and writes an object holding default values instead.
                jo[p.PropertyName] = v == null ? JValue.CreateNull() : JToken.FromObject(v, ser);
            }
            return jo;
        }

        static void ReadTop(JObject jo, object target, JsonSerializer ser)
        {
            var contract = (JsonObjectContract)s_Resolver.ResolveContract(target.GetType());
            foreach (var p in contract.Properties)
            {
                if (p.Ignored || !jo.TryGetValue(p.PropertyName, out var tok)) continue;
                p.ValueProvider.SetValue(target, tok.Type == JTokenType.Null ? null : tok.ToObject(p.PropertyType, ser));
            }
            if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsArray || obj is System.Collections.IList) return "{}";
            return WriteTop(obj, Serializer(prettyPrint)).ToString(prettyPrint ? Formatting.Indented : Formatting.None);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = Activator.CreateInstance(type, true);
            ReadTop(JObject.Parse(json), target, Serializer(false));
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            ReadTop(JObject.Parse(json), objectToOverwrite, Serializer(false));
        }
    }
}
