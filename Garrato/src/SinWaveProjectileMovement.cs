/*
 * Adds a sine-wave offset to a projectile's next position, scaled per axis by amounts and rotated
 * into a chosen frame.
 */
using UnityEngine;

namespace Garrato
{
	public class SinWaveProjectileMovement : ProjectileMovementModifier
	{
		public bool doOriginalRotation = true;
		public float movementSpeed;
		public Vector3 amounts = new Vector3(1f,0,0);

		private Vector3 InternalModifyMovement(Vector3 newPosition, Vector3 direction)
		{
			// Example: with amounts (1,0,0), the offset swings between -1 and 1 units on the
			// rotated x axis.
			var value = Mathf.Sin(Time.fixedTime * movementSpeed);

			var movement = new Vector3(value * amounts.x, value * amounts.y, value * amounts.z);
			var rot = Quaternion.Euler(direction) * movement;
			return newPosition + rot;
		}

		public override Vector3 ModifyMovement(Vector3 newPosition, Vector3 oldPosition)
		{
			// Only one of the two methods applies the wave: this one uses the current rotation,
			// and the other uses the shooting direction.
			if (doOriginalRotation) return newPosition;

			return InternalModifyMovement(newPosition, transform.eulerAngles);
		}

		public override Vector3 ModifyMovementNoRotation(Vector3 newPosition, Vector3 oldPosition, Vector3 originalRotation)
		{
			// The projectile passes its shooting direction here; its look rotation gives the Euler angles.
			if (doOriginalRotation)
				return InternalModifyMovement(newPosition, Quaternion.LookRotation(originalRotation).eulerAngles);

			return newPosition;
		}
	}
}
