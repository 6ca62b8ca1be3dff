/*
 * Drives a camera toward position, rotation and field-of-view targets at fixed rates per second.
 * Each Set call stores a target and a speed and turns that channel on. Update then steps every
 * enabled channel each frame and keeps holding it at the target until StopTargeting turns all
 * three off. Field of view goes through CameraSettings' override rather than the Camera directly,
 * so CameraSettings must be on the same object.
 */
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Enables a camera to travel to a target position and rotation
    /// Used for cell previews and eventually cutscenes
    /// </summary>
    [RequireComponent(typeof(Camera), typeof(CameraSettings))]
    public class CameraLookAt : MonoBehaviour
    {
        public Camera Camera
        {
            get
            {
                if (_camera == null)
                {
                    _camera = GetComponent<Camera>();
                }
                return _camera;
            }
        }

        public CameraSettings CameraSettings
        {
            get
            {
                if (cameraSettings == null)
                {
                    cameraSettings = GetComponent<CameraSettings>();
                }
                return cameraSettings;
            }
        }

        public void SetPositionTarget(Vector3 targetPosition, float speed)
        {
            this.targetPosition = targetPosition;
            enablePosition = true;
            positionSpeed = speed;
        }

        public void SetRotationTarget(Quaternion targetRotation, float speed)
        {
            this.targetRotation = targetRotation;
            enableRotation = true;
            rotationSpeed = speed;
        }

        public void SetFovTarget(float targetFov, float speed)
        {
            this.targetFov = targetFov;
            fovSpeed = speed;

            // On the first FOV target the override is seeded with the camera's current field of
            // view, so the animation starts from where the camera is rather than from an old
            // override value.
            if (!enableFov)
            {
                CameraSettings.EnableOverrideFOV(Camera.fieldOfView);
            }

            enableFov = true;
        }

        public void StopTargeting()
        {
            // Releasing the override hands the field of view back to CameraSettings' normal
            // calculation; position and rotation simply stay where they are.
            CameraSettings.DisableOverrideFOV();
            enableFov = false;
            enablePosition = false;
            enableRotation = false;
        }

        private void Update()
        {
            if (enablePosition)
            {
                // Speed is in units per second and MoveTowards never overshoots: with speed 5 at
                // 0.02 s per frame the camera moves at most 0.1 units.
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, Time.deltaTime * positionSpeed);
            }
            if (enableRotation)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
            }
            if (enableFov)
            {
                CameraSettings.EnableOverrideFOV(Mathf.MoveTowards(CameraSettings.OverrideFovValue, targetFov, Time.deltaTime * fovSpeed));
            }
        }

        private Vector3 targetPosition;
        private Quaternion targetRotation;
        private float targetFov;
        private float positionSpeed;
        private float rotationSpeed;
        private float fovSpeed;
        private bool enablePosition;
        private bool enableRotation;
        private bool enableFov;

        private Camera _camera;
        private CameraSettings cameraSettings;
    }
}
