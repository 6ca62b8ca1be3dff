// Stand-in for the Odin Serializer API (Sirenix.Serialization): formats, contexts, config, external reference resolvers.
using System;

namespace Sirenix.Serialization
{
    public enum DataFormat
    {
        Binary = 0,
        JSON = 1,
        Nodes = 2
    }

    /// <summary>Marks a field or auto-property for Odin serialization, even when it is non-public or [NonSerialized].</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class OdinSerializeAttribute : Attribute
    {
    }

    public interface IExternalIndexReferenceResolver
    {
        bool CanReference(object value, out int index);
        bool TryResolveReference(int index, out object value);
    }

    public interface IExternalGuidReferenceResolver
    {
        IExternalGuidReferenceResolver NextResolver { get; set; }
        bool CanReference(object value, out Guid guid);
        bool TryResolveReference(Guid guid, out object value);
    }

    public interface IExternalStringReferenceResolver
    {
        IExternalStringReferenceResolver NextResolver { get; set; }
        bool CanReference(object value, out string id);
        bool TryResolveReference(string id, out object value);
    }

    /// <summary>
    /// Only this one option is kept. Odin's SerializationConfig also holds the serialization policy
    /// and the debug and logging settings.
    /// </summary>
    public class SerializationConfig
    {
        /// <summary>When true, members whose data cannot be read are skipped instead of failing the whole value.</summary>
        public bool AllowDeserializeInvalidData;
    }

    public sealed class SerializationContext
    {
        private SerializationConfig config;

        public SerializationConfig Config
        {
            get { return config ?? (config = new SerializationConfig()); }
            set { config = value; }
        }

        public IExternalIndexReferenceResolver IndexReferenceResolver { get; set; }
        public IExternalGuidReferenceResolver GuidReferenceResolver { get; set; }
        public IExternalStringReferenceResolver StringReferenceResolver { get; set; }
    }

    public sealed class DeserializationContext
    {
        private SerializationConfig config;

        public SerializationConfig Config
        {
            get { return config ?? (config = new SerializationConfig()); }
            set { config = value; }
        }

        public IExternalIndexReferenceResolver IndexReferenceResolver { get; set; }
        public IExternalGuidReferenceResolver GuidReferenceResolver { get; set; }
        public IExternalStringReferenceResolver StringReferenceResolver { get; set; }
    }
}
