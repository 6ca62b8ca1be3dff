using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Marks this object's transform as an oriented box volume: a unit cube centred on the object,
    /// rotated and scaled with it, so a scale of (4,2,4) covers ±2 on x and z and ±1 on y (the same
    /// box VolumeRecord.Contains tests). Draws the box in the editor in the colour the volume
    /// component on the same object asks for.
    /// </summary>
    [ExecuteAlways]
    public class VolumeVisual : MonoBehaviour
    {
        /// <summary>
        /// Implemented by the volume components that sit next to a VolumeVisual; the colour tells
        /// the volume kinds apart in the scene view.
        /// </summary>
        public interface IVolumeVisual
        {
            Color VolumeColor { get; }
        }

        [Range(0, 1)]
        public float fillAlpha = 0.1f;

        public Color GetVolumeColor()
        {
            IVolumeVisual volume = GetComponent<IVolumeVisual>();
            return volume != null ? volume.VolumeColor : Color.white;
        }

        private void OnDrawGizmos()
        {
            Color color = GetVolumeColor();
            Matrix4x4 oldMatrix = Gizmos.matrix;
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            Gizmos.color = new Color(color.r, color.g, color.b, fillAlpha);
            Gizmos.DrawCube(Vector3.zero, Vector3.one);
            Gizmos.color = color;
            Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
            Gizmos.matrix = oldMatrix;
        }

        /// <summary>
        /// Is the point inside the unit box of this transform (oriented, scaled, including the
        /// parents' transforms)? The faces count as inside.
        /// </summary>
        public static bool PointInOABB(Vector3 point, Transform volume)
        {
            if (volume == null)
            {
                return false;
            }
            return InUnitBox(volume.InverseTransformPoint(point));
        }

        /// <summary>
        /// Same test for a box given by position, rotation and scale, for example a record's
        /// stored transform. A zero scale axis gives an empty box.
        /// </summary>
        public static bool PointInOABB(Vector3 point, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            if (scale.x == 0 || scale.y == 0 || scale.z == 0)
            {
                return false;
            }
            local = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            return InUnitBox(local);
        }

        private static bool InUnitBox(Vector3 local)
        {
            return Mathf.Abs(local.x) <= 0.5f && Mathf.Abs(local.y) <= 0.5f && Mathf.Abs(local.z) <= 0.5f;
        }
    }
}
