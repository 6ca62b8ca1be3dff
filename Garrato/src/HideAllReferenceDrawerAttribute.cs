using System;

namespace Garrato
{
    /// <summary>
    /// Marks a list of polymorphic references (serialized by Odin) whose inspector should draw
    /// each element's fields directly, without the reference picker around them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideAllReferenceDrawerAttribute : Attribute
    {
    }
}
