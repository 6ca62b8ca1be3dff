// Stand-in for Odin's SerializationUtility: values are written as JSON through Newtonsoft.Json with Odin's member rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Sirenix.Serialization
{
    public static class SerializationUtility
    {
        public static byte[] SerializeValue<T>(T value, DataFormat format, SerializationContext context = null)
        {
            return OdinJson.Serialize(value, typeof(T), format, OdinJson.RefsOf(context));
        }

        public static byte[] SerializeValue<T>(T value, DataFormat format, out List<UnityEngine.Object> unityObjects, SerializationContext context = null)
        {
            unityObjects = new List<UnityEngine.Object>();
            var refs = OdinJson.RefsOf(context);
            refs.Index = new UnityObjectListResolver(unityObjects);
            return OdinJson.Serialize(value, typeof(T), format, refs);
        }

        public static byte[] SerializeValueWeak(object value, DataFormat format, SerializationContext context = null)
        {
            return OdinJson.Serialize(value, typeof(object), format, OdinJson.RefsOf(context));
        }

        public static byte[] SerializeValueWeak(object value, DataFormat format, out List<UnityEngine.Object> unityObjects)
        {
            return SerializeValue<object>(value, format, out unityObjects);
        }

        public static void SerializeValue<T>(T value, Stream stream, DataFormat format, SerializationContext context = null)
        {
            byte[] bytes = SerializeValue(value, format, context);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static T DeserializeValue<T>(byte[] bytes, DataFormat format, DeserializationContext context = null)
        {
            return (T)OdinJson.Deserialize(bytes, typeof(T), format, OdinJson.RefsOf(context), AllowInvalid(context));
        }

        public static T DeserializeValue<T>(byte[] bytes, DataFormat format, List<UnityEngine.Object> referencedUnityObjects, DeserializationContext context = null)
        {
            var refs = OdinJson.RefsOf(context);
            refs.Index = new UnityObjectListResolver(referencedUnityObjects);
            return (T)OdinJson.Deserialize(bytes, typeof(T), format, refs, AllowInvalid(context));
        }

        public static object DeserializeValueWeak(byte[] bytes, DataFormat format, DeserializationContext context = null)
        {
            return OdinJson.Deserialize(bytes, typeof(object), format, OdinJson.RefsOf(context), AllowInvalid(context));
        }

        public static object DeserializeValueWeak(byte[] bytes, DataFormat format, List<UnityEngine.Object> referencedUnityObjects)
        {
            return DeserializeValue<object>(bytes, format, referencedUnityObjects);
        }

        public static T DeserializeValue<T>(Stream stream, DataFormat format, DeserializationContext context = null)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return DeserializeValue<T>(ms.ToArray(), format, context);
        }

        /// <summary>
        /// Deep copy through serialization. Strings, primitives and Unity objects come back as they are;
        /// Unity objects inside the copied value stay the same instances.
        /// </summary>
        public static object CreateCopy(object obj)
        {
            if (obj == null) return null;
            Type type = obj.GetType();
            if (obj is string || type.IsPrimitive || type.IsEnum || obj is UnityEngine.Object) return obj;

            var unityObjects = new List<UnityEngine.Object>();
            var refs = new ExternalRefs { Index = new UnityObjectListResolver(unityObjects) };
            byte[] bytes = OdinJson.Serialize(obj, type, DataFormat.Binary, refs);
            return OdinJson.Deserialize(bytes, type, DataFormat.Binary, refs, false);
        }

        private static bool AllowInvalid(DeserializationContext context)
        {
            return context != null && context.Config.AllowDeserializeInvalidData;
        }
    }

    /// <summary>Index resolver over a list of Unity objects: the list collects them on write and hands them back on read.</summary>
    internal sealed class UnityObjectListResolver : IExternalIndexReferenceResolver
    {
        private readonly List<UnityEngine.Object> objects;

        public UnityObjectListResolver(List<UnityEngine.Object> objects)
        {
            this.objects = objects ?? new List<UnityEngine.Object>();
        }

        public bool CanReference(object value, out int index)
        {
            var obj = value as UnityEngine.Object;
            if (ReferenceEquals(obj, null))
            {
                index = -1;
                return false;
            }
            index = objects.IndexOf(obj);
            if (index < 0)
            {
                index = objects.Count;
                objects.Add(obj);
            }
            return true;
        }

        public bool TryResolveReference(int index, out object value)
        {
            value = index >= 0 && index < objects.Count ? objects[index] : null;
            return value != null;
        }
    }

    /// <summary>The external resolvers of one serialization call, and the ids they give Unity objects.</summary>
    internal sealed class ExternalRefs
    {
        public IExternalIndexReferenceResolver Index;
        public IExternalGuidReferenceResolver Guid;
        public IExternalStringReferenceResolver String;

        public const string IndexPrefix = "eref:";
        public const string GuidPrefix = "gref:";
        public const string StringPrefix = "sref:";

        public bool TryGetId(object value, out string id)
        {
            if (Index != null && Index.CanReference(value, out int index))
            {
                id = IndexPrefix + index;
                return true;
            }
            for (var r = Guid; r != null; r = r.NextResolver)
            {
                if (r.CanReference(value, out Guid guid))
                {
                    id = GuidPrefix + guid.ToString("N");
                    return true;
                }
            }
            for (var r = String; r != null; r = r.NextResolver)
            {
                if (r.CanReference(value, out string sid))
                {
                    id = StringPrefix + sid;
                    return true;
                }
            }
            id = null;
            return false;
        }

        public static bool IsExternalId(string id)
        {
            return id != null && (id.StartsWith(IndexPrefix, StringComparison.Ordinal) || id.StartsWith(GuidPrefix, StringComparison.Ordinal)
                || id.StartsWith(StringPrefix, StringComparison.Ordinal));
        }

        public bool TryResolve(string id, out object value)
        {
            value = null;
            if (id == null) return false;
            if (id.StartsWith(IndexPrefix, StringComparison.Ordinal))
            {
                return Index != null && int.TryParse(id.Substring(IndexPrefix.Length), out int index) && Index.TryResolveReference(index, out value);
            }
            if (id.StartsWith(GuidPrefix, StringComparison.Ordinal))
            {
                if (!System.Guid.TryParse(id.Substring(GuidPrefix.Length), out Guid guid)) return false;
                for (var r = Guid; r != null; r = r.NextResolver)
                {
                    if (r.TryResolveReference(guid, out value)) return true;
                }
                value = null;
                return false;
            }
            if (id.StartsWith(StringPrefix, StringComparison.Ordinal))
            {
                string sid = id.Substring(StringPrefix.Length);
                for (var r = String; r != null; r = r.NextResolver)
                {
                    if (r.TryResolveReference(sid, out value)) return true;
                }
                value = null;
            }
            return false;
        }
    }

    internal static class OdinJson
    {
        public static ExternalRefs RefsOf(SerializationContext context)
        {
            var refs = new ExternalRefs();
            if (context != null)
            {
                refs.Index = context.IndexReferenceResolver;
                refs.Guid = context.GuidReferenceResolver;
                refs.String = context.StringReferenceResolver;
            }
            return refs;
        }

        public static ExternalRefs RefsOf(DeserializationContext context)
        {
            var refs = new ExternalRefs();
            if (context != null)
            {
                refs.Index = context.IndexReferenceResolver;
                refs.Guid = context.GuidReferenceResolver;
                refs.String = context.StringReferenceResolver;
            }
            return refs;
        }

        private static JsonSerializer CreateSerializer(ExternalRefs refs, bool allowInvalid)
        {
            var resolver = new OdinReferenceResolver(refs);
            var settings = new JsonSerializerSettings
            {
                ContractResolver = OdinContractResolver.Instance,
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                FloatFormatHandling = FloatFormatHandling.String,
                MaxDepth = null,
                ReferenceResolverProvider = () => resolver,
            };
            settings.Converters.Add(new UnityObjectConverter(refs));
            settings.Converters.Add(new PairDictionaryConverter());
            if (allowInvalid)
            {
                settings.Error = (sender, args) => args.ErrorContext.Handled = true;
            }
            return JsonSerializer.Create(settings);
        }

        public static byte[] Serialize(object value, Type declaredType, DataFormat format, ExternalRefs refs)
        {
            var serializer = CreateSerializer(refs, false);
            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture))
            using (var writer = new JsonTextWriter(sw))
            {
                // Every format other than DataFormat.JSON comes out here as unindented JSON text,
                // so DataFormat.Binary gives compact JSON bytes, unlike Odin, whose Binary format
                // writes its own binary layout that is not JSON. DataFormat.JSON gives the same
                // JSON, only indented.
                writer.Formatting = format == DataFormat.JSON ? Formatting.Indented : Formatting.None;
                if (declaredType == typeof(object) && value != null)
                {
                    ObjectSlotConverter.Instance.WriteJson(writer, value, serializer);
                }
                else
                {
                    serializer.Serialize(writer, value, declaredType);
                }
            }
            return new UTF8Encoding(false).GetBytes(sb.ToString());
        }

        public static object Deserialize(byte[] bytes, Type type, DataFormat format, ExternalRefs refs, bool allowInvalid)
        {
            if (bytes == null || bytes.Length == 0) return type.IsValueType ? Activator.CreateInstance(type) : null;
            var serializer = CreateSerializer(refs, allowInvalid);
            using (var sr = new StreamReader(new MemoryStream(bytes), Encoding.UTF8))
            using (var reader = new JsonTextReader(sr))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.MaxDepth = null;
                object result;
                if (type == typeof(object))
                {
                    if (!reader.Read()) return null;
                    result = ObjectSlotConverter.Instance.ReadJson(reader, typeof(object), null, serializer);
                }
                else
                {
                    result = serializer.Deserialize(reader, type);
                }
                if (result == null && type.IsValueType) result = Activator.CreateInstance(type);
                return result;
            }
        }
    }
}
