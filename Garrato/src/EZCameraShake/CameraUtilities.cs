/*
 * Vector helpers for camera shake: per-axis angle smoothing and component-wise multiplication.
 */
namespace EZCameraShake {
    using UnityEngine;

    public class CameraUtilities {
        /// <summary>
        /// SmoothDampAngle takes the shortest way around 360 degrees on each axis, and the velocity
        /// carries state between calls, so callers must pass the same vector each frame.
        /// </summary>
        public static Vector3 SmoothDampEuler(Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime) {
            Vector3 result;
            result.x = Mathf.SmoothDampAngle(current.x, target.x, ref velocity.x, smoothTime);
            result.y = Mathf.SmoothDampAngle(current.y, target.y, ref velocity.y, smoothTime);
            result.z = Mathf.SmoothDampAngle(current.z, target.z, ref velocity.z, smoothTime);
            return result;
        }

        /// <summary>
        /// v is a struct copy, so the caller's vector stays unchanged; (1,2,3) × (2,0,1) gives
        /// (2,0,3).
        /// </summary>
        public static Vector3 MultiplyVectors(Vector3 v, Vector3 w) {
            v.x *= w.x;
            v.y *= w.y;
            v.z *= w.z;
            return v;
        }
    }
}
