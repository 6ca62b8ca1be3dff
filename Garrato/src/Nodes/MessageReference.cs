/*
 * Serializable holder for a message type stored by its name and resolved with Type.GetType, plus
 * an attribute that records a base type.
 */
using System;

namespace Garrato.Nodes
{
    [Serializable]
    public class MessageReference
    {
        public string messageName;

        public Type GetMessageType()
        {
            // Returns null when the stored name does not resolve to a type.
            return Type.GetType(messageName);
        }
    }

    [Serializable]
    public class MessageReferenceUsageAttribute : Attribute
    {
        public Type baseType;

        public MessageReferenceUsageAttribute(Type baseType)
        {
            this.baseType = baseType;
        }
    }
}
