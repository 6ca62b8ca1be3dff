using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Launch velocities for a projectile fired at a fixed speed that must land on a target under
    /// constant gravity (no drag).
    /// </summary>
    public static class BallisticTrajectory
    {
        /// <summary>
        /// Finds the launch velocities of magnitude projSpeed that carry a projectile from projPos
        /// to target, with gravity the positive downward acceleration. Returns the number of
        /// solutions (0, 1 or 2); s0 is the flatter arc and s1 the higher one. Unused outputs are
        /// zero.
        /// </summary>
        public static int solve_ballistic_arc(Vector3 projPos, float projSpeed, Vector3 target, float gravity, out Vector3 s0, out Vector3 s1)
        {
            s0 = Vector3.zero;
            s1 = Vector3.zero;

            if (projSpeed <= 0f)
                return 0;

            Vector3 diff = target - projPos;
            Vector3 horizontal = new Vector3(diff.x, 0f, diff.z);
            float x = horizontal.magnitude;
            float y = diff.y;
            float v2 = projSpeed * projSpeed;

            // Without gravity the straight line is the only path.
            if (gravity <= 0f)
            {
                if (diff.sqrMagnitude <= 0f)
                    return 0;
                s0 = diff.normalized * projSpeed;
                return 1;
            }

            // Target straight above or below: fire vertically if the height can be reached.
            if (x < 1e-4f)
            {
                if (y > 0f && v2 < 2f * gravity * y)
                    return 0;
                s0 = (y >= 0f ? Vector3.up : Vector3.down) * projSpeed;
                return 1;
            }

            // From y = x tan(a) - g x^2 / (2 v^2 cos^2(a)):
            // tan(a) = (v^2 +- sqrt(v^4 - g (g x^2 + 2 y v^2))) / (g x)
            float discriminant = v2 * v2 - gravity * (gravity * x * x + 2f * y * v2);
            if (discriminant < 0f)
                return 0;

            float root = Mathf.Sqrt(discriminant);
            Vector3 forward = horizontal / x;

            float lowAngle = Mathf.Atan2(v2 - root, gravity * x);
            float highAngle = Mathf.Atan2(v2 + root, gravity * x);

            s0 = forward * (Mathf.Cos(lowAngle) * projSpeed) + Vector3.up * (Mathf.Sin(lowAngle) * projSpeed);
            if (root <= 0f)
                return 1;

            s1 = forward * (Mathf.Cos(highAngle) * projSpeed) + Vector3.up * (Mathf.Sin(highAngle) * projSpeed);
            return 2;
        }
    }
}
