using System;
using System.Reflection;
using Garrato.Reflection;
using UnityEngine;

namespace Garrato.AI
{
    [Serializable]
    public class Edge
    {
        public Vector3 start;
        public Vector3 end;
        public Vector3 startUp;
        public Vector3 endUp;
        public float length;
        public Quaternion facingNormal;
        /// <summary>
        /// Lets facingNormal be computed once and reused; it must be cleared if start or end
        /// change.
        /// </summary>
        public bool facingNormalCalculated = false; // expensive calculation, store once

        public Edge(Vector3 startPoint, Vector3 endPoint)
        {
            start = startPoint;
            end = endPoint;
        }
    }

    // This type is used by instancing code to help serialize each package's custom data.
    [Serializable]
    public class PackageInstanceData
    {
        /// <summary>
        /// Goes through a reflection cache so repeated lookups on the same type skip fresh
        /// reflection.
        /// </summary>
        public static FieldInfo[] GetInstanceDataFields(Type type)
        {
            return ReflectionCache.GetFields(type);
        }
    }
}
