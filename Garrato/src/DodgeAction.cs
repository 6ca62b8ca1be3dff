/*
 * Pushes the character sideways or backward for movementTime seconds after StartAction. For a
 * player it can kick the camera field of view up at start and back down in OnStop. Update reads
 * the direction every frame, so SetDirection can be called any time before the first tick. If it
 * is never called, the enum default Left applies.
 */
using System;
using UnityEngine;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/Character/Actions/Dodge Action")]
	public class DodgeAction : CharacterAction
	{
		public enum DodgeDirection
		{
			Left,
			Right,
			Back,
		}

		[SerializeField]
		private float movementSpeed;
		[SerializeField]
		private float movementTime;
		[SerializeField]
		private bool enableFOVKick;
		[SerializeField]
		private CameraSettings.FOVKickSettings fovKick;

		[SerializeField]
		private Avatar.AnimationClipSelection leftDodge;
		[SerializeField]
		private Avatar.AnimationClipSelection rightDodge;
		[SerializeField]
		private Avatar.AnimationClipSelection backDodge;

		private DodgeDirection direction;
		private bool completed;
		private float startTime;

		public override void Initialize(CharacterBase character)
		{
			base.Initialize(character);
		}

		public void SetDirection(DodgeDirection direction)
		{
			this.direction = direction;
		}

		public override void StartAction()
		{
			base.StartAction();
			startTime = Time.time;
			if(enableFOVKick)
			{
				(character as PlayerCharacter)?.cameraController.FOVKickUp(fovKick);
			}
		}

		private Vector3 GetDirection(DodgeDirection direction)
		{
			switch(direction)
			{
				case DodgeDirection.Left:
					return -character.transform.right;
				case DodgeDirection.Right:
					return character.transform.right;
				// Back and any unlisted value both move along the character's backward axis.
				case DodgeDirection.Back:
				default:
					return -character.transform.forward;
			}
		}

		public override bool Update()
		{
			if(startTime + movementTime > Time.time)
			{
				// Speed is scaled per frame, so movementSpeed 8 with movementTime 0.25 covers
				// about 2 units whatever the frame rate.
				Vector3 velocity = GetDirection(direction) * movementSpeed * Time.deltaTime;
				character.Navigator.Move(velocity);
				return false;
			}
			return true;
		}

		public override void OnStop()
		{
			if(enableFOVKick)
			{
				(character as PlayerCharacter)?.cameraController.FOVKickDown(fovKick);
			}
			base.OnStop();
		}

		public override void ForceStopAction()
		{
			base.ForceStopAction();
		}
	}
}
