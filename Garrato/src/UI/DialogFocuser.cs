/*
 * Keeps the camera, depth of field and speaker name aimed at the current dialog focus while this
 * component is enabled. OnEnable saves the camera and player rotations, computes focus points and
 * a turn speed, and subscribes to two messages. Update then gives the camera a FOV target and a
 * rotation target every frame. OnDisable restores the saved rotations and unsubscribes.
 * SetDialogFocusMessage moves the focus to another target or back to the dialog UI's owner, and
 * focus changes and AddDialogMemberMessage collect extra participants whose dialog start and
 * complete are triggered. DialogFocusTarget supplies the focus points, from either a dialog owner
 * or a fixed world point with a radius.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Cinemachine;

namespace Garrato.UI
{
    public class DialogFocuser : MonoBehaviour
    {
        public DialogUI dialogUI;
        public DOFFocus dofFocus;
        public TMP_Text nameText;
        public GameObject nameContainer;

        /// <summary>
        /// fovFocusSpeed is the speed Update passes to the camera's FOV target; SnapUpdate passes a
        /// very large value in its place.
        /// </summary>
        [Header("FOV")]
        public float fovFocusSpeed;
        /// <summary>
        /// Base FOV. Update adds the distance to the radius point times fovDistanceEffect and
        /// clamps the sum to minFov..maxFov, so base 30, distance 4 and effect 2 give 38 before
        /// clamping.
        /// </summary>
        public float fovFocusTarget;
        public float fovDistanceEffect;
        public float minFov;
        public float maxFov;

        /// <summary>
        /// CalculateInitialValues multiplies rotationLookSpeed by the Euclidean distance between
        /// the current and target Euler angles, then clamps the result to
        /// minRotationSpeed..maxRotationSpeed.
        /// </summary>
        [Header("Rotation")]
        public float rotationLookSpeed;
        public float minRotationSpeed;
        public float maxRotationSpeed;
        /// <summary>
        /// Static, so every focuser shares it. It is added to the Y of focus points only for
        /// owner-based targets, not for fixed-position ones.
        /// </summary>
        public static float lookAtYOffset = -0.18f;

        private CameraLookAt cameraLookAt;

        /// <summary>
        /// Camera rotation saved in OnEnable and written back in OnDisable.
        /// </summary>
        private Quaternion originalRotation;

        private Quaternion originalPlayerRotation;

        /// <summary>
        /// Cached owner pose. Update recomputes the focus points only when the owner's position or
        /// rotation differs from these values.
        /// </summary>
        private Vector3 lastDialogOwnerPosition;
        private Quaternion lastDialogOwnerRotation;

        /// <summary>
        /// The owner's focus center plus the vertical offset, used as the look-at point. The radius
        /// variant is pushed toward the camera and is used for the DOF focus on enable and for the
        /// FOV distance.
        /// </summary>
        private Vector3 lastDialogFocusPosition;
        private Vector3 lastDialogFocusRadiusPosition;

        /// <summary>
        /// Set only when the focus is computed, not every frame, so the camera turns at one speed
        /// for the whole move to a target.
        /// </summary>
        private float currentRotationSpeed;

        /// <summary>
        /// Once SetDialogFocusMessage sets this, it replaces the dialog UI's owner as the focus. It
        /// is cleared on disable and by a clear message.
        /// </summary>
        private DialogFocusTarget overrideFocusOwner;

        public DialogFocusTarget FocusOwner
        {
            // With no override, every read builds a new wrapper. It therefore always reflects
            // dialogUI.dialogOwner at that moment, and two reads never return the same instance.
            get
            {
                if (overrideFocusOwner != null)
                {
                    return overrideFocusOwner;
                }
                else
                {
                    return new DialogFocusTarget(dialogUI.dialogOwner);
                }
            }
        }

        /// <summary>
        /// Participants other than the main owner. On disable, each one that is a live
        /// NonPlayerCharacter gets TriggerDialogComplete(true).
        /// </summary>
        private List<DialogFocusTarget> additionalDialogs;

        /// <summary>
        /// clear drops the override and ignores target. snap moves the camera to the new focus at
        /// once instead of easing toward it.
        /// </summary>
        public class SetDialogFocusMessage : MessageBase
        {
            public bool clear;
            public bool snap;
            public DialogFocusTarget target;
        }

        public class AddDialogMemberMessage : MessageBase
        {
            public DialogFocusTarget target;
        }

        /// <summary>
        /// Green marks the look-at point; red marks the radius point moved toward the camera.
        /// </summary>
        private void OnDrawGizmos()
        {
            // Position debugging
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(lastDialogFocusPosition, 0.1f);

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(lastDialogFocusRadiusPosition, 0.1f);
        }

        /// <summary>
        /// Refreshes the cached focus points and owner pose, then picks the turn speed from how far
        /// the camera must turn. An Euler difference of (0, 30, 0) gives 30, and with
        /// rotationLookSpeed 0.1 the speed is 3 before clamping.
        /// </summary>
        private void CalculateInitialValues()
        {
            lastDialogFocusPosition = FocusOwner.GetDialogFocusPosition(false);
            lastDialogFocusRadiusPosition = FocusOwner.GetDialogFocusPosition(true);

            lastDialogOwnerPosition = FocusOwner.Position;
            lastDialogOwnerRotation = FocusOwner.Rotation;

            var initRotation = Quaternion.LookRotation(lastDialogFocusPosition - cameraLookAt.transform.position);
            var rotationAngle = Vector3.Distance(cameraLookAt.transform.rotation.eulerAngles, initRotation.eulerAngles);
            currentRotationSpeed = Mathf.Clamp(rotationLookSpeed * rotationAngle, minRotationSpeed, maxRotationSpeed);
        }

        private void OnEnable()
        {
            // A new list on each enable, so members from an earlier dialog are not carried over.
            additionalDialogs = new List<DialogFocusTarget>();

            // The next line dereferences cameraLookAt, so a current camera with a CameraLookAt
            // must exist when this component enables.
            cameraLookAt = CameraManager.CurrentCamera?.GetComponent<CameraLookAt>();
            originalRotation = cameraLookAt.Camera.transform.rotation;

            originalPlayerRotation = PlayerCharacter.instance.transform.rotation;

            // Must run after cameraLookAt is found, because it measures from the camera transform.
            CalculateInitialValues();

            if (dofFocus != null)
            {
                dofFocus.EnableEffect();
                dofFocus.SetFocus(lastDialogFocusRadiusPosition);
            }

            UpdateName();

            // Subscribed only after the initial values are set, so a focus message cannot arrive
            // before cameraLookAt and the cached points exist.
            MessagingSystem.AddLegacyListener<SetDialogFocusMessage>(SetDialogFocus);
            MessagingSystem.AddLegacyListener<AddDialogMemberMessage>(AddDialogMember);

            FocusOwner.owner?.SetDialogActive(true);
            GarratoGame.instance.DialogEnabled = true;
        }

        public void OnDisable()
        {
            // While quitting, nothing is restored or unsubscribed.
            if (WorldSingletonManager.IsQuitting)
            {
                return;
            }

            MessagingSystem.RemoveLegacyListener<SetDialogFocusMessage>(SetDialogFocus);
            MessagingSystem.RemoveLegacyListener<AddDialogMemberMessage>(AddDialogMember);

            if (dofFocus != null)
            {
                dofFocus.DisableEffect();
            }

            // Restores the rotations saved in OnEnable, undoing any turn made during the dialog.
            PlayerCharacter.instance.transform.rotation = originalPlayerRotation;
            if (cameraLookAt != null)
            {
                cameraLookAt.StopTargeting();
                cameraLookAt.transform.rotation = originalRotation;
            }

            // FocusOwner is read before the override is cleared below, so the owner switched off
            // is the one that was focused.
            FocusOwner.owner?.SetDialogActive(false);
            GarratoGame.instance.DialogEnabled = false;

            // Reset focus for added characters
            foreach (var target in additionalDialogs)
            {
                if (target.owner is NonPlayerCharacter nonPlayerCharacter && nonPlayerCharacter != null)
                {
                    nonPlayerCharacter.TriggerDialogComplete(true);
                }
            }

            // Remove override focus. We don't care about focusing it anymore.
            overrideFocusOwner = null;
        }

        private void Update()
        {
            var ownerPosition = FocusOwner.Position;
            var ownerRotation = FocusOwner.Rotation;

            // Focus points are refreshed only when the owner moves or rotates. The DOF focus below
            // is recomputed every frame regardless.
            if (ownerPosition != lastDialogOwnerPosition || ownerRotation != lastDialogOwnerRotation)
            {
                lastDialogOwnerPosition = ownerPosition;
                lastDialogOwnerRotation = ownerRotation;

                lastDialogFocusPosition = FocusOwner.GetDialogFocusPosition(false);
                lastDialogFocusRadiusPosition = FocusOwner.GetDialogFocusPosition(true);
            }

            if (dofFocus != null)
            {
                dofFocus.SetFocus(FocusOwner.GetDialogFocusPosition(false));
            }

            if (cameraLookAt != null)
            {
                // The distance is measured to the radius point, not the center, so a larger focus
                // radius moves that point closer to the camera.
                var distanceToTarget = Vector3.Distance(lastDialogFocusRadiusPosition, cameraLookAt.transform.position);
                var fovTarget = Mathf.Clamp(fovFocusTarget + (distanceToTarget * fovDistanceEffect), minFov, maxFov);
                cameraLookAt.SetFovTarget(fovTarget, fovFocusSpeed);
                var lookRotation = Quaternion.LookRotation(lastDialogFocusPosition - cameraLookAt.transform.position);
                cameraLookAt.SetRotationTarget(lookRotation, currentRotationSpeed);
            }
        }

        /// <summary>
        /// Sets the same targets as Update, with two differences: it refreshes the cached pose and
        /// points unconditionally, and it passes very large speeds in place of fovFocusSpeed and
        /// currentRotationSpeed.
        /// </summary>
        private void SnapUpdate()
        {
            var ownerPosition = FocusOwner.Position;
            var ownerRotation = FocusOwner.Rotation;

            lastDialogOwnerPosition = ownerPosition;
            lastDialogOwnerRotation = ownerRotation;

            lastDialogFocusPosition = FocusOwner.GetDialogFocusPosition(false);
            lastDialogFocusRadiusPosition = FocusOwner.GetDialogFocusPosition(true);

            if (dofFocus != null)
            {
                dofFocus.SetFocus(FocusOwner.GetDialogFocusPosition(false));
            }

            if (cameraLookAt != null)
            {
                var distanceToTarget = Vector3.Distance(lastDialogFocusRadiusPosition, cameraLookAt.transform.position);
                var fovTarget = Mathf.Clamp(fovFocusTarget + (distanceToTarget * fovDistanceEffect), minFov, maxFov);
                cameraLookAt.SetFovTarget(fovTarget, 100000);
                var lookRotation = Quaternion.LookRotation(lastDialogFocusPosition - cameraLookAt.transform.position);
                cameraLookAt.SetRotationTarget(lookRotation, 10000);
            }
        }

        private void UpdateName()
        {
            // Hides the name when there is no owner or the owner has no DialogName, as with a
            // fixed-position target.
            if (FocusOwner.owner?.DialogName != null)
            {
                nameText.text = FocusOwner.owner.DialogName;
                nameContainer.SetActive(true);
            }
            else
            {
                nameText.text = "";
                nameContainer.SetActive(false);
            }
        }

        private void AddDialogMember(AddDialogMemberMessage message)
        {
            // Contains compares by reference because DialogFocusTarget defines no equality, so
            // only the same wrapper instance counts as a duplicate. Targets whose owner is the
            // main dialog owner are never added.
            if (!additionalDialogs.Contains(message.target) && message.target.owner != dialogUI.dialogOwner)
            {
                additionalDialogs.Add(message.target);

                // Focus add character
                if (message.target.owner is NonPlayerCharacter nonPlayerCharacter && nonPlayerCharacter != null)
                {
                    nonPlayerCharacter.TriggerDialogStart();
                }
            }
        }

        private void SetDialogFocus(SetDialogFocusMessage message)
        {
            // The old focus owner is switched off before the override changes and the new one
            // switched on after, since FocusOwner resolves differently on each side of the change.
            FocusOwner.owner?.SetDialogActive(false);

            if (message.clear)
            {
                overrideFocusOwner = null;
            }
            else
            {
                overrideFocusOwner = message.target;
            }

            FocusOwner.owner?.SetDialogActive(true);

            // Check if we need to add focus
            if (!message.clear && !additionalDialogs.Contains(message.target) && message.target.owner != dialogUI.dialogOwner)
            {
                // A focused target also joins the participants, so it gets TriggerDialogComplete
                // when the dialog ends. Clear messages skip this because their target is ignored.
                additionalDialogs.Add(message.target);

                // Focus new added character
                if (message.target.owner is NonPlayerCharacter nonPlayerCharacter && nonPlayerCharacter != null)
                {
                    nonPlayerCharacter.TriggerDialogStart();
                }
            }

            // Recomputes the points and turn speed for the new target. Without snap, Update eases
            // the camera there.
            CalculateInitialValues();
            UpdateName();

            if (message.snap)
            {
                SnapUpdate();
            }
        }

        /// <summary>
        /// Either wraps a dialog owner, taking position, rotation and focus area from it, or holds
        /// a fixed world point and radius with identity rotation and no vertical offset.
        /// </summary>
        public class DialogFocusTarget
        {
            public Vector3 targetPositon;
            public float targetRadius;
            public IDialogOwner owner;

            public Quaternion Rotation
            {
                get
                {
                    return owner?.Owner.transform.rotation ?? Quaternion.identity;
                }
            }

            public Vector3 Position
            {
                get
                {
                    // For a fixed target, Position is the stored point, which Update compares with
                    // the cached position to detect movement.
                    if (owner != null)
                    {
                        return owner?.Owner.transform.position ?? GetDialogFocusPosition(true);
                    }
                    else
                    {
                        return targetPositon;
                    }
                }
            }

            public DialogFocusTarget(IDialogOwner owner)
            {
                this.owner = owner;
            }

            public DialogFocusTarget(Vector3 worldPosition, float radius)
            {
                targetPositon = worldPosition;
                targetRadius = radius;
            }

            /// <summary>
            /// Finds the focus center and, if asked, pushes it toward the current camera by the
            /// radius. With center (0, 1.8, 0), radius 0.3 and the camera at (0, 1.8, 5), the
            /// direction is (0, 0, 1), giving (0, 1.8, 0.3). With an owner, the -0.18 offset makes
            /// that (0, 1.62, 0.3).
            /// </summary>
            public Vector3 GetDialogFocusPosition(bool applyRadius)
            {
                var position = owner?.DialogFocusArea.center ?? targetPositon;
                var radius = owner?.DialogFocusArea.radius ?? targetRadius;
                var verticalOffset = owner != null ? lookAtYOffset : 0;

                // Needs CameraManager.CurrentCamera. If the camera sits exactly on the center, the
                // normalized direction is zero and the radius adds nothing.
                var directionToCam = (CameraManager.CurrentCamera.transform.position - position).normalized;

                if (applyRadius)
                {
                    return position + (directionToCam * radius) + new Vector3(0, verticalOffset, 0);
                }
                else
                {
                    return position + new Vector3(0, verticalOffset, 0);
                }
            }
        }
    }
}
