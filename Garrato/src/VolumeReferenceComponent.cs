using Garrato.RecordSystem;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Links a scene volume to its VolumeRecord, and registers the volume with the
    /// VolumeReferenceManager while enabled, so code holding only a record or a position can find
    /// the loaded volume.
    /// </summary>
    [RequireComponent(typeof(VolumeVisual))]
    public class VolumeReferenceComponent : MonoBehaviour
    {
        /// <summary>
        /// Off for volumes that work without a record; they are then never found by record.
        /// </summary>
        public bool enableRecord = true;

        [RecordReferenceInfo(typeof(VolumeRecord))]
        public RecordReference recordReference;

        public VolumeRecord VolumeRecord => enableRecord ? recordReference?.GetRecord<VolumeRecord>() : null;

        /// <summary>
        /// The id of the referenced record, or RecordID.Null without an enabled reference.
        /// </summary>
        public RecordID RecordID => enableRecord && recordReference != null ? recordReference.RecordID : RecordID.Null;

        public bool Contains(Vector3 point)
        {
            return VolumeVisual.PointInOABB(point, transform);
        }

        private void OnEnable()
        {
            if (!Application.isPlaying) return;
            VolumeReferenceManager manager = WorldSingleton<VolumeReferenceManager>.Instance;
            if (manager != null)
            {
                manager.Register(this);
            }
        }

        private void OnDisable()
        {
            if (!Application.isPlaying || WorldSingleton<VolumeReferenceManager>.IsQuittingOrReloading) return;
            VolumeReferenceManager manager = WorldSingleton<VolumeReferenceManager>.Instance;
            if (manager != null)
            {
                manager.Unregister(this);
            }
        }
    }
}
