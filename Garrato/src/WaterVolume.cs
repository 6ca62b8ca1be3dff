using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A body of water characters can swim in: the bounds of its collider (or of the object when it
    /// has none), with the water surface at the top of those bounds.
    /// </summary>
    public class WaterVolume : MonoBehaviour
    {
        private static readonly List<WaterVolume> activeVolumes = new List<WaterVolume>();

        [SerializeField] private Collider volumeCollider;

        private void OnEnable()
        {
            if (volumeCollider == null)
            {
                volumeCollider = GetComponent<Collider>();
            }
            activeVolumes.Add(this);
        }

        private void OnDisable()
        {
            activeVolumes.Remove(this);
        }

        public Bounds GetBounds()
        {
            if (volumeCollider != null)
            {
                return volumeCollider.bounds;
            }
            return new Bounds(transform.position, transform.lossyScale);
        }

        public float GetSurfaceHeight()
        {
            return GetBounds().max.y;
        }

        public bool Contains(Vector3 position)
        {
            return GetBounds().Contains(position);
        }

        /// <summary>
        /// The enabled volume containing the point, or null.
        /// </summary>
        public static WaterVolume Find(Vector3 position)
        {
            foreach (WaterVolume volume in activeVolumes)
            {
                if (volume != null && volume.Contains(position))
                {
                    return volume;
                }
            }
            return null;
        }
    }
}
