using System.Collections.Generic;
using Garrato.RecordSystem;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Keeps the volumes (VolumeReferenceComponent) of the loaded scenes, and finds them by their
    /// record or by a point inside them.
    /// </summary>
    public class VolumeReferenceManager : WorldSingleton<VolumeReferenceManager>
    {
        private readonly List<VolumeReferenceComponent> volumes = new List<VolumeReferenceComponent>();

        public IReadOnlyList<VolumeReferenceComponent> Volumes => volumes;

        public void Register(VolumeReferenceComponent volume)
        {
            if (volume != null && !volumes.Contains(volume))
            {
                volumes.Add(volume);
            }
        }

        public void Unregister(VolumeReferenceComponent volume)
        {
            volumes.Remove(volume);
        }

        /// <summary>
        /// The loaded volume linked to the record, or null when the id is RecordID.Null or the
        /// volume's scene is not loaded.
        /// </summary>
        public VolumeReferenceComponent GetVolumeWithReference(RecordID recordID)
        {
            if (recordID == RecordID.Null)
            {
                return null;
            }
            volumes.RemoveAll(v => v == null);
            foreach (VolumeReferenceComponent volume in volumes)
            {
                if (volume.enableRecord && volume.recordReference != null && volume.recordReference.RecordID.Equals(recordID))
                {
                    return volume;
                }
            }
            return null;
        }

        /// <summary>
        /// Every component of type T on the loaded volumes whose box holds the point.
        /// </summary>
        public List<T> GetVolumesOfTypeOverlappingPoint<T>(Vector3 point)
        {
            List<T> result = new List<T>();
            volumes.RemoveAll(v => v == null);
            foreach (VolumeReferenceComponent volume in volumes)
            {
                if (!volume.isActiveAndEnabled || !volume.Contains(point))
                {
                    continue;
                }
                foreach (T component in volume.GetComponents<T>())
                {
                    result.Add(component);
                }
            }
            return result;
        }
    }
}
