/*
 * Base class for position filters that Projectile collects from its children and applies on every
 * physics step.
 */
using UnityEngine;

namespace Garrato
{
	public abstract class ProjectileMovementModifier : MonoBehaviour
	{
		public abstract Vector3 ModifyMovement(Vector3 newPosition, Vector3 oldPosition);
		public abstract Vector3 ModifyMovementNoRotation(Vector3 newPosition, Vector3 oldPosition, Vector3 originalRotation);
	}
}
