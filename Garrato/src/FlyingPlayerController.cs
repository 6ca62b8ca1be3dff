/*
 * Flying movement mode with no gravity. Horizontal motion follows the player's own forward and
 * right axes. Space or Left Control add vertical speed up or down, at the same movement speed.
 * Vertical acceleration is cleared each step so the navigator adds none of its own.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Player Controller/Flying Player Controller")]
    public class FlyingPlayerController : PlayerController
    {
        public override float GetGravityMultiplier()
        {
            return 0f;
        }

        protected override void UpdateMovement()
        {
            GetInput(out var curSpeed, out var nonForwardSpeed);
            moveDelta = player.transform.forward * input.y + player.transform.right * input.x;
            moveDelta *= curSpeed;

            if (Input.GetKey(KeyCode.Space))
                moveDelta += Vector3.up * player.Stats.GetMovementSpeed(true);

            if (Input.GetKey(KeyCode.LeftControl))
                moveDelta -= Vector3.up * player.Stats.GetMovementSpeed(true);

            // Scaled by fixedDeltaTime because the base class runs UpdateMovement from
            // FixedUpdate.
            Navigator.Move(moveDelta * Time.fixedDeltaTime);
            isTryingToNotMoveBackwards = moveDelta != Vector3.zero;
            Navigator.ClearVerticalAcceleration();
        }
    }
}
