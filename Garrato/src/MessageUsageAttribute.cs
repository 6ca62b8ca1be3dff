/*
 * Defines an attribute that holds the types passed where it is applied and returns them through
 * Arguments; with no types given, the array is empty.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Garrato
{
    public class MessageUsageAttribute : Attribute
    {
        private System.Type[] arguments;
        
        public Type[] Arguments => arguments;

        public MessageUsageAttribute(params Type[] arguments)
        {
            this.arguments = arguments;
        }
    }
}
