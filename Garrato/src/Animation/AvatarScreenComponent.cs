/*
 * Switches a camera between two framing setups, body and face. Each setup is a pivot plus a camera
 * point, and switching re-parents the camera under the active setup's camera point with zero local
 * offset and rotation. Awake first records the local pose of every pivot and camera point, so
 * ResetPivot and ResetCameraPoint can restore them later. Those resets act only on whichever setup
 * is current.
 */
using UnityEngine;

namespace Garrato.Animation
{
    public class AvatarScreenComponent : MonoBehaviour
    {
        [SerializeField] new Camera camera;
        [SerializeField] TargetMode bodyPivot;
        [SerializeField] TargetMode facePivot;

        /// <summary>
        /// True selects bodyPivot and false selects facePivot, both for CurrentTargetMode and for
        /// the resets.
        /// </summary>
        bool pointModeBody = true;
        /// <summary>
        /// Set by any SetPointMode call; if one happens before Awake, Awake keeps that choice
        /// instead of forcing body mode.
        /// </summary>
        bool setPointMode;

        public TargetMode CurrentTargetMode => pointModeBody ? bodyPivot : facePivot;
        public Transform Pivot => CurrentTargetMode.pivot;
        public Transform CameraPoint => CurrentTargetMode.camera;

        void Awake()
        {
            bodyPivot.InitializeOriginals();
            facePivot.InitializeOriginals();
            
            if (!setPointMode)
                SetPointMode(true);
        }

        public void UpdateEyesPosition(Vector3 eyesPosition)
        {
            // Moves the face pivot in world space whichever mode is active.
            facePivot.pivot.transform.position = eyesPosition;
        }

        public void ResetCameraPoint()
        {
            CurrentTargetMode.ResetCameraPoint();
        }

        public void ResetPivot()
        {
            CurrentTargetMode.ResetPivot();
        }

        public void SetPointMode(bool body)
        {
            setPointMode = true;
            pointModeBody = body;
            camera.transform.parent = body ? bodyPivot.camera : facePivot.camera;
            camera.transform.localPosition = Vector3.zero;
            camera.transform.localRotation = Quaternion.identity;
        }

        [System.Serializable]
        public class TargetMode
        {
            public Transform pivot;
            public Transform camera;
            Vector3 originalCameraPosition;

            Quaternion originalCameraRotation;
            Vector3 originalPivotPosition;
            Quaternion originalPivotRotation;

            public void InitializeOriginals()
            {
                originalPivotPosition = pivot.localPosition;
                originalPivotRotation = pivot.localRotation;
                originalCameraPosition = camera.localPosition;
                originalCameraRotation = camera.localRotation;
            }

            public void ResetPivot()
            {
                pivot.localPosition = originalPivotPosition;
                pivot.localRotation = originalPivotRotation;
            }

            public void ResetCameraPoint()
            {
                camera.localPosition = originalCameraPosition;
                camera.localRotation = originalCameraRotation;
            }
        }
    }
}
