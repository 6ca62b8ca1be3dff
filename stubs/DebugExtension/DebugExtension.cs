// Stand-in for the "Debug Extension" asset's DebugExtension drawing helpers (debug shapes in the scene view); draws nothing.
using UnityEngine;

public static class DebugExtension
{
    /// <summary>
    /// Every overload has an empty body, so the colour, radius, duration and depthTest arguments
    /// are ignored; the asset instead draws the shape with scene-view debug lines that last for the
    /// given duration.
    /// </summary>
    public static void DebugWireSphere(Vector3 position, Color color, float radius = 1f, float duration = 0f, bool depthTest = true) { }
    public static void DebugWireSphere(Vector3 position, float radius = 1f, float duration = 0f, bool depthTest = true) { }

    public static void DebugArrow(Vector3 position, Vector3 direction, Color color, float duration = 0f, bool depthTest = true) { }
    public static void DebugArrow(Vector3 position, Vector3 direction, float duration = 0f, bool depthTest = true) { }

    public static void DebugBounds(Bounds bounds, Color color, float duration = 0f, bool depthTest = true) { }
    public static void DebugBounds(Bounds bounds, float duration = 0f, bool depthTest = true) { }

    public static void DebugCircle(Vector3 position, Vector3 up, Color color, float radius = 1f, float duration = 0f, bool depthTest = true) { }
    public static void DebugCircle(Vector3 position, Vector3 up, float radius = 1f, float duration = 0f, bool depthTest = true) { }

    public static void DebugCapsule(Vector3 start, Vector3 end, Color color, float radius = 1f, float duration = 0f, bool depthTest = true) { }
    public static void DebugCapsule(Vector3 start, Vector3 end, float radius = 1f, float duration = 0f, bool depthTest = true) { }
}
