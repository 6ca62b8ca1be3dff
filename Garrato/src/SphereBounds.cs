using System;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A sphere given by centre and radius; whether the centre is local or world space is up to
    /// the owner (dialog focus areas store it relative to their object).
    /// </summary>
    [Serializable]
    public struct SphereBounds
    {
        public Vector3 center;
        public float radius;

        public SphereBounds(Vector3 center, float radius)
        {
            this.center = center;
            this.radius = radius;
        }

        public bool Contains(Vector3 point)
        {
            return (point - center).sqrMagnitude <= radius * radius;
        }
    }
}
