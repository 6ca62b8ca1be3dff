using UnityEngine;
using Garrato.Utility;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/Player Controller/Swimming Controller")]
	public class SwimmingPlayerController : PlayerController
	{
		/// <summary>
		/// Clears vertical acceleration carried in from the previous controller, so a fall or jump
		/// does not keep pushing the player once swimming starts.
		/// </summary>
		public override void OnSwitch()
		{
			base.OnSwitch();

			Navigator.ClearVerticalAcceleration();
		}

		/// <summary>
		/// Swimming applies no gravity, so vertical motion comes only from input and the surface
		/// check below.
		/// </summary>
		public override float GetGravityMultiplier()
		{
			return 0;
		}

		protected override void RotateView()
		{
			if (firstPerson)
			{
				base.RotateView();
				return;
			}

			if (fullPivotMode)
			{
				player.inputManager.mouseLook.LookRotation(CameraPivot, 1f);
				return;
			}

			player.inputManager.mouseLook.LookRotation(player.Transform, CameraPivot, 1f);
		}

		protected override void UpdateMovement()
		{
			// The camera's forward is used for movement, so looking up or down makes the player
			// swim up or down.
			GetInput(out float speed, out _);

			// forward movement
			moveDelta = player.cameraController.currentCamera.transform.forward * input.y + player.transform.right * input.x;
			moveDelta *= speed;

			// Checks that you are moving upwards and the water is lower than the player
			// if so, apply gravity to the player
			if (player.waterInteractor.transform.position.y > player.CurrentWaterVolume.GetSurfaceHeight() && moveDelta.y > 0)
			{
				// Above the surface, upward speed is reduced by 9.8 units per second, which
				// stops the player rising out of the water.
				moveDelta -= new Vector3(0, 9.8f, 0);
			}

			Navigator.Move(moveDelta * Time.fixedDeltaTime);

			// jumping
			var distanceFromSurface = Mathf.Abs(player.waterInteractor.transform.position.y-player.CurrentWaterVolume.GetSurfaceHeight());

			if(InputManager.IsKeyDown("jump"))
				{
				// A jump happens only within 0.25 units of the surface. Deeper than that, the jump
				// key makes the player swim up at normal speed.
				if(distanceFromSurface < 0.25f)
				{
					jump = false;
					Navigator.Jump(player.Stats.GetWaterJumpSpeed());
					player.PlayEquipmentShuffle(1f);
				}
					else
				{
					// Move up
					Navigator.Move(Vector3.up * speed * Time.fixedDeltaTime);
				}
			}

			// Crouch makes the player swim down at the same speed as moving up.
			if (InputManager.IsKeyDown("crouch"))
			{
				Navigator.Move(Vector3.down * speed * Time.fixedDeltaTime);
			}
		}
	}
}
