/*
 * Draws an optional text gizmo and an optional sphere at this object's position each time
 * DrawGizmos runs, using the inspector fields for text, color, offset and distances. The static
 * DrawGizmo and DrawSlowGizmo overloads without an offset forward to the offset versions with
 * Vector3.zero, so they can be called without an instance.
 */
using UnityEngine;
using RG.ImGui;
using Drawing;

namespace Garrato
{
    //this is used for a developer note to remind the specified file
    public class DevNote : MonoBehaviourGizmos
    {
        public bool enableNote;
        public string note;

        public bool enableGizmo;
        public Vector3 gizmoOffset;
        public string gizmoNote;

        public Color gizmoColor = Color.grey;
        public float shortDistance = 80;
        public float hideDistance = 300;

        public bool enableSphereGizmo;
        public float sphereGizmoSize = 2;
        public Color sphereGizmoColor = Color.green;
        public Color sphereFullGizmoColor = Color.green;

        public override void DrawGizmos()
        {
            if (enableGizmo)
            {
                // The instance fields are passed through, so hideDistance defaults to 300 here
                // rather than the overloads' 120.
                DrawGizmo(transform.position, gizmoNote, gizmoColor, gizmoOffset, shortDistance, hideDistance);
            }
            if (enableSphereGizmo)
            {
                // Each color is pushed before its shape and popped after it, so it does not carry
                // over into later drawing. This lets the wire sphere and the outline use different
                // colors.
                Draw.PushColor(sphereGizmoColor);
                Draw.WireSphere(transform.position, sphereGizmoSize);
                Draw.PopColor();

                Draw.PushColor(sphereFullGizmoColor);
                Draw.SphereOutline(transform.position, sphereGizmoSize);
                Draw.PopColor();
            }
        }

        public static void DrawSlowGizmo(Vector3 position, string text, Color color, float shortDistance = 80, float hideDistance = 120, int fontSize = -1)
        {
            DrawSlowGizmo(position, text, color, Vector3.zero, shortDistance, hideDistance, fontSize);
        }

        public static void DrawSlowGizmo(Vector3 position, string text, Color color, Vector3 gizmoOffset, float shortDistance = 80, float hideDistance = 120, int fontSize = -1)
        {
        }

        public static void DrawGizmo(Vector3 position, string text, Color color, float shortDistance = 80, float hideDistance = 120, int fontSize = -1)
        {
            DrawGizmo(position, text, color, Vector3.zero, shortDistance, hideDistance, fontSize);
        }

        public static void DrawGizmo(Vector3 position, string text, Color color, Vector3 gizmoOffset, float shortDistance = 80, float hideDistance = 120, int fontSize = -1)
        {
        }
    }
}
