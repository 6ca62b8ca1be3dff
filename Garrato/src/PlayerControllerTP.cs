/*
 * Third-person mode. Movement directions come from the camera pivot, flattened onto the ground
 * plane. The body turns gradually while the camera pivot keeps its world pose. With nothing held,
 * or with the item sheathed, the body turns toward the movement direction; otherwise it turns
 * toward the camera's forward. Aiming and attacking scale the turn speed by
 * aimingRotateSpeedMultiplier. Switching off snaps the body to the third-person pivot's yaw.
 */
using UnityEngine;
using Garrato.Animation;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Player Controller/Player Controller TP")]
    public class PlayerControllerTP : PlayerController
    {
        [SerializeField]
        private float bodyRotateSpeed;
        [SerializeField]
        private float minBodyRotateSpeed = 0.1f;
        [SerializeField]
        private float maxBodyRotateSpeed = 0.1f;
        [SerializeField]
        private float aimingRotateSpeedMultiplier;

        public override void Init(PlayerCharacter player, bool firstPerson)
        {
            base.Init(player, firstPerson);
            player.inputManager.mouseLook.Init(player.transform);
        }
        /// <summary>
        /// The pivot's local rotation is cleared before the base registration, so the view starts
        /// lined up with the body.
        /// </summary>
        public override void OnSwitch()
        {
            CameraPivot.localRotation = Quaternion.identity;
            base.OnSwitch();
        }

        public override void OnSwitchOff()
        {
            base.OnSwitchOff();
            // The body takes the pivot's yaw so the next mode faces where the camera looked.
            // SyncTransforms pushes the new transform to physics at once.
            player.transform.rotation = Quaternion.Euler(0, player.cameraController.ThirdPersonCameraPivot.rotation.eulerAngles.y, 0);
            Physics.SyncTransforms();
        }

        /// <summary>
        /// Left empty so that resetting the view does not level the pivot in this mode.
        /// </summary>
        public override void ResetView()
        {

        }
        /// <summary>
        /// Zeroing y and normalizing again keeps looking up or down from shrinking horizontal
        /// movement. For example, a pivot forward of (0, 0.6, 0.8) becomes (0, 0, 1).
        /// </summary>
        protected override void GetMoveDirection(out Vector3 forward, out Vector3 right)
        {
            forward = CameraPivot.transform.forward;
            forward.y = 0;
            forward.Normalize();
            right = CameraPivot.transform.right;
            right.y = 0;
            right.Normalize();
        }

        private void RotateTowardsMovement(Vector3 forwardDir, Vector3 desiredMove, float speedMultiplier)
        {
            // The angle is measured from the camera forward passed in, not from desiredMove.
            var crtAngle = Vector3.Angle(forwardDir, player.transform.forward);
            // Angle/360 is clamped between the two limits, which are both 0.1 by default. With
            // bodyRotateSpeed 720, a 0.02 step and a 90° angle, 0.25 clamps to 0.1, giving 1.44
            // degrees per step before speedMultiplier is applied.
            var rotateSpeed = Time.fixedDeltaTime * bodyRotateSpeed * Mathf.Clamp(crtAngle/360, minBodyRotateSpeed, maxBodyRotateSpeed) * speedMultiplier;
            player.transform.rotation = Quaternion.RotateTowards(player.transform.rotation, Quaternion.LookRotation(desiredMove), rotateSpeed);
        }

        /// <summary>
        /// When the item is sheathed, the body turns to face the movement, so backward input is not
        /// slowed.
        /// </summary>
        protected override bool SlowBackwardsMovement()
        {
            return player.CurrentItemHandStateHandler == null || player.CurrentItemHandStateHandler.state != ItemHandStateHandler.State.Sheathed;
        }

        /// <summary>
        /// Runs from Update and uses the input stored by the last movement step.
        /// </summary>
        protected override void RotateView()
        {
            player.inputManager.mouseLook.LookRotation(CameraPivot, 1);
            GetMoveDirection(out var forward, out var right);
            Vector3 desiredMove = forward * input.y + right * input.x;
            var isMoving = desiredMove.magnitude > 0.1f;
            var isAiming = player.CurrentItemHandStateHandler != null && player.CurrentItemHandStateHandler.state == ItemHandStateHandler.State.Aiming;
            var isAttacking = player.CurrentItemHandStateHandler != null &&
                (player.CurrentItemHandStateHandler.state == ItemHandStateHandler.State.QuickAttacking ||
                player.CurrentItemHandStateHandler.state == ItemHandStateHandler.State.HardAttacking);

            // When the player is idle and not aiming or attacking, the body is left as it is.
            if (!isMoving && !isAiming && !isAttacking) return;

            var speedMultiplier = (isAiming || isAttacking) ? aimingRotateSpeedMultiplier : 1;
            // The pivot's world pose is saved and restored, so turning the body does not change
            // it. Mouse look is then given the resulting local rotation so its state matches.
            Vector3 originalCameraPos = CameraPivot.position;
            Quaternion originalCameraRot = CameraPivot.rotation;

            // When not equipping anything, rotate body when trying to move
            if (player.CurrentItemHandStateHandler == null || player.CurrentItemHandStateHandler.state == ItemHandStateHandler.State.Sheathed)
                RotateTowardsMovement(forward, desiredMove, speedMultiplier);
            else
                RotateTowardsMovement(forward, forward, speedMultiplier);

            CameraPivot.position = originalCameraPos;
            CameraPivot.rotation = originalCameraRot;
            player.inputManager.mouseLook.SetRotation(CameraPivot.localRotation); 
        }
       
    }
}
