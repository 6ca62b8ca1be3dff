/*
 * Record holding a reference to a single ScriptableObject.
 */
using System;
using UnityEngine;

namespace Garrato.RecordSystem
{
    [Serializable]
    public class SORecord : Record
    {
        public ScriptableObject scriptableObject;
    }
}
