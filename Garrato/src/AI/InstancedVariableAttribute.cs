/*
 * Marks a member, with an optional hideField flag for code that reads it.
 */
using System;

namespace Garrato.AI
{
    public class InstancedVariableAttribute : Attribute
    {
        public bool hideField = false;

        public InstancedVariableAttribute(bool hideField = false)
        {
            this.hideField = hideField;
        }
    }
}
