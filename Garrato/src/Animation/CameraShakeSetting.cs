using UnityEngine;

namespace Garrato.Animation
{
    /// <summary>
    /// A camera shake asset used by animation events. strength is given relative to the source's
    /// facing (z forward), so a forward thrust shakes along the direction the source faces.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Camera Shake Setting")]
    public class CameraShakeSetting : ScriptableObject
    {
        public Vector3 strength = Vector3.one;
        public float roughness = CameraShakePoint.defaultRoughness;
        public float fadeIn = 0.1f;
        public float fadeOut = 0.1f;
        public float maxDistance = CameraShakePoint.defaultMaxDistance;

        public void ShakeAtPoint(Vector3 position, Vector3 forward)
        {
            Quaternion facing = forward.sqrMagnitude > 0f ? Quaternion.LookRotation(forward) : Quaternion.identity;
            Vector3 world = facing * strength;
            CameraShakePoint.ShakeAtPoint(position, Mathf.Abs(world.x), Mathf.Abs(world.y), Mathf.Abs(world.z), fadeIn, fadeOut, roughness, maxDistance);
        }
    }
}
