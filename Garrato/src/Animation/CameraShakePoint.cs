using UnityEngine;

namespace Garrato.Animation
{
    /// <summary>
    /// A camera shake that starts at a point in the world: the player's camera shakes with a
    /// strength that fades to nothing at maxDistance from the point.
    /// </summary>
    public static class CameraShakePoint
    {
        public const float defaultRoughness = 4f;
        public const float defaultMaxDistance = 20f;

        /// <summary>
        /// x, y and z are the strengths along the three axes; their length is the shake magnitude
        /// at the point itself.
        /// </summary>
        public static void ShakeAtPoint(Vector3 position, float x, float y, float z, float fadeIn, float fadeOut, float roughness = defaultRoughness, float maxDistance = defaultMaxDistance)
        {
            PlayerCharacter player = PlayerCharacter.instance;
            if (player == null || player.cameraController == null || maxDistance <= 0f)
            {
                return;
            }

            float distance = Vector3.Distance(player.CameraPosition, position);
            float falloff = 1f - Mathf.Clamp01(distance / maxDistance);
            float magnitude = new Vector3(x, y, z).magnitude * falloff;
            if (magnitude <= 0f)
            {
                return;
            }
            player.cameraController.ShakeCamera(magnitude, roughness, fadeIn, fadeOut);
        }
    }
}
