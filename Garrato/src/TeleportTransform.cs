using System;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A position with an euler rotation, stored relative to an object (for example the spot a
    /// character is moved to when sitting on a bench) until ConvertToWorld places it.
    /// </summary>
    [Serializable]
    public class TeleportTransform
    {
        public Vector3 position;
        /// <summary>
        /// Euler angles in degrees.
        /// </summary>
        public Vector3 rotation;

        public TeleportTransform()
        {
        }

        public TeleportTransform(Vector3 position, Vector3 rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// Treats this as local to the given transform and returns it in world space; the parent's
        /// scale moves the position but does not scale the rotation.
        /// </summary>
        public TeleportTransform ConvertToWorld(Transform parent)
        {
            if (parent == null)
            {
                return new TeleportTransform(position, rotation);
            }
            Vector3 worldPosition = parent.TransformPoint(position);
            Vector3 worldRotation = (parent.rotation * Quaternion.Euler(rotation)).eulerAngles;
            return new TeleportTransform(worldPosition, worldRotation);
        }
    }
}
