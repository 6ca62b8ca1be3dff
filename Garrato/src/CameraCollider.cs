/*
 * Places the camera on the line from the focus point opposite the character's camera direction, at
 * a distance changed by scrolling. If geometry in the collision mask blocks that line, the camera
 * moves in to the first hit. Start reads the parent character and the starting distance.
 * ChangeDist and Update share targetDistance, which Update clamps every frame before placing the
 * camera.
 */
using UnityEngine;

namespace Garrato
{
    public class CameraCollider : MonoBehaviour
    {
        public Transform focusPoint;
        public LayerMask collisionMask;
        public float maxDistance = 4f;
        public float minDistance = 1f;
        public float scrollMult = 0.1f;

        private float targetDistance;

        private CharacterBase character;

        public void Start()
        {
            character = GetComponentInParent<CharacterBase>();
            targetDistance = Vector3.Distance(transform.position, focusPoint.position);
        }

        public void ChangeDist(float deltaDistance)
        {
            // A positive delta shortens the distance: with scrollMult 0.1, a delta of 5 brings the
            // camera 0.5 units closer.
            targetDistance -= deltaDistance * scrollMult;
            // Called directly so the new distance is clamped and applied at once.
            Update();
        }

        public void Update()
        {
            targetDistance = Mathf.Clamp(targetDistance, minDistance, maxDistance);

            Ray ray = new Ray(focusPoint.position, -character.CameraDirection);
            Debug.DrawLine(ray.origin, ray.origin + ray.direction * targetDistance);

            // Trigger colliders are ignored, so only solid colliders in the mask pull the camera
            // in.
            if (Physics.Raycast(ray, out RaycastHit hit, targetDistance, collisionMask.value, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point;
            }
            else
            {
                transform.position = focusPoint.position + targetDistance*-character.CameraDirection;
            }
        }
    }
}
