/*
 * Climbing mode with no gravity. Forward input becomes a distance along the current climbable, and
 * the climbable returns the new position. The navigator then moves by the difference from where
 * the player stands. Each step the player faces the climbable's direction, and a Space press is
 * handed to the climbable as a jump attempt.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Player Controller/Ladder Controller")]
    public class LadderPlayerController : PlayerController
    {
        [SerializeField]
        private float speedMultiplier = 0.5f; 

        public override float GetGravityMultiplier()
        {
            return 0f;
        }
        protected override void RotateView()
        {
            player.inputManager.mouseLook.LookRotation(CameraPivot, 1f);
        }

        protected override void UpdateMovement()
        {
            GetInput(out var curSpeed, out var nonForwardSpeed);
            // Forward input moves along the climbable at movement speed scaled by speedMultiplier
            // (0.5 by default), per rendered frame rather than per fixed step.
            float applyInput = input.y * nonForwardSpeed *speedMultiplier* Time.deltaTime;
            var newCoord = player.CurrentClimbable.MoveOn(player, -applyInput);
            Navigator.Move(newCoord - player.transform.position);
            Navigator.ClearVerticalAcceleration();
            // Rotation is set directly on every step, so mouse look never turns the body while
            // climbing; RotateView turns only the camera pivot.
            player.transform.rotation = Quaternion.LookRotation(player.CurrentClimbable.Direction); 

            if (Input.GetKeyDown(KeyCode.Space))
            {
                player.CurrentClimbable.OnTryJump(player);
            }
        }
    }
}
