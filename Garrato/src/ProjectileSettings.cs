using System;
using UnityEngine;

namespace Garrato
{
	[Serializable]
	public class ProjectileSettings
	{
		public float mass;
		public float speed;
		public float radius;
		/// <summary>
		/// Seconds before the shot destroys itself.
		/// </summary>
		public float lifetime = 1;
		public bool destroyOnHit = true;
		public Vector3 offset;

		[Tooltip("Used to correct final position on hit surface")]
		public bool enableSpawnFallback = false;
		public float spawnFallbackOffset = 0; // By how much is the projectile moved from the hit object by default.

		[Header("Bounce")]
		public bool enableBounce = false;

		[Header("Destructable")]
		public bool enableDestructable = false;
		public float destructableHealth = 1;
		public VisualEffect destructableOnDamageVisualEffect;
		public VisualEffect destructableOnDestroyVisualEffect;

		[Header("Deflect")]
		public bool enableDeflect;
		public VisualEffect deflectVisualEffect;
		public float deflectSpeed = -1;
		public float deflectMass = -1;

		[Header("Character Knockback")]
		public float knockbackForce;

		[Header("Force")]
		public bool enableForce = false;
		public bool onlyApplyForceToHitObject = false;
		public float forceAmount = 0;
		public float forceRange = 0; // of explosion
		public float forceOffset = 0; // direction based distance from projectile

		[Header("Assets")]
		public VisualEffect onDestroyVisualEffect;


		/// <summary>
		/// Calculates the ideal initial force from the projectile
		/// </summary>
		/// <param name="startPosition"> The position you are shooting from</param>
		/// <param name="targetPosition"> Target you are shooting at</param>
		/// <param name="impulse"> the out vector used in the AddForce</param>
		/// <returns> Returns false if the target cannot be reached. For example, because speed * lifetime = range is too short.</returns>
		public bool CalculateTrajectory(Vector3 startPosition, Vector3 targetPosition, out Vector3 impulse)
		{
			// Check wether the projectile can theoretically reach the target
			if (speed * lifetime +radius < Vector3.Distance(startPosition, targetPosition))
			{
				impulse = Vector3.one;// return false object
				return false;
			}
			impulse = Vector3.zero;

			// Calculates it as if no gravity was there

			if (mass == 0)
			{
				impulse = (targetPosition - startPosition).normalized * speed;
				return true;
			}

			// Gravity is scaled by mass, matching the integration in Projectile. A mass of 0 flies
			// straight.
			var g = Physics.gravity.y * mass;
			
			var solutions = new Vector3[2];
			if (BallisticTrajectory.solve_ballistic_arc(startPosition, speed, targetPosition, -g, out solutions[0], out solutions[1]) == 0)
			{
				// No ballistic arc reaches the target
				return false;
			}
			else
			{
				// The first of the two arc solutions is used.
				impulse = solutions[0];
				return true;


			}
			
			
		}

		/// <summary>
		/// Reduces damage based on falloff.
		/// Damage below the falloff distance is constant and drops linearly to zero over the falloff range.
		/// </summary>
		public static float CalculateDamageFalloff(float damage, float distance, float falloffDistance, float falloff)
		{
			// Distance at or below falloffDistance returns full damage. For damage 10,
			// falloffDistance 5, falloff 10 and distance 10: (10-5)/10 = 0.5, so 5 damage. A
			// falloff of 0 beyond the limit divides by zero, which gives infinity, clamped to 0
			// damage.
			if (distance == 0 && falloffDistance == 0) return damage;
			if (distance < falloffDistance) return damage;

			var noDamageAdjusted = (distance - falloffDistance) / falloff;
	
			return Mathf.Lerp(damage, 0, Mathf.Clamp01(noDamageAdjusted));
		}
	}
}
